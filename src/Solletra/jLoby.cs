/*
 * Runs a lobby screen as an XNA drawable game component that waits out a countdown and then has
 * the host start a match. The constructor registers the component, clears per-match globals in
 * GameGlobals and may close a system-link session. Update sends each local gamer's avatar once,
 * counts WaitCnt down, and then has each local host send a start message carrying a fresh random
 * seed before the component disables itself. Draw rebuilds the lobby text every frame (roster,
 * voice state, prompts and controls) in Japanese or English and queues it on jC.FontDMgr.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Globalization;
using Microsoft.Xna.Framework.Net;
using Cmn;

namespace Solletra
{
    /// <summary>
    /// Constructing an instance is enough to make it live, because the constructor adds it to
    /// aGame.Components and no other setup is needed.
    /// </summary>
    public class jLoby : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Becomes true once the avatar messages have gone out, so Update sends them at most once
        /// per lobby instance.
        /// </summary>
        bool OneceF;
        /// <summary>
        /// Number of Update calls to wait before the host sends the start message; it counts down
        /// by one per Update.
        /// </summary>
        int WaitCnt = 360;
        //----------------------------------------------------
        public jLoby(Game aGame) : base(aGame)
        {
            aGame.Components.Add(this);
            // Sets this component's place in the order in which the game's components are updated.
            this.UpdateOrder = 50;
            GameGlobals.NoCreateF = false;
            GameGlobals.SippaiF = false;
            GameGlobals.WaitDrawCnt = 0;

            //試用版モードでない時は、システムリンクのネットワークセッションを解放する
            if (GameGlobals.networkSession != null && !Guide.IsTrialMode)
            {
                // Despite its name, this flag ends up true when any signed-in gamer lacks the
                // online-session privilege.
                bool GestAllowOK = false;
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    if (!gamer.Privileges.AllowOnlineSessions)
                    {
                        GestAllowOK = true; break;
                    }
                }

                // The system-link session is disposed only when every signed-in gamer may join
                // online sessions; with no signed-in gamers the loop finds none lacking it, so the
                // session is also disposed.
                if (!GestAllowOK)
                {
                    if (GameGlobals.NetSessionType == NetworkSessionType.SystemLink)
                    {
                        //ネットワークセッションを解放する
                        GameGlobals.networkSession.Dispose();
                        GameGlobals.networkSession = null;
                    }
                }
            }

            //----
            if (GameGlobals.networkSession != null)
            {
                // Gamers whose Tag holds no jPlayerInit are skipped, so their win counts stay as
                // they are.
                foreach (NetworkGamer gamer in GameGlobals.networkSession.AllGamers)
                {
                    jPlayerInit p = (jPlayerInit)gamer.Tag;
                    if (p != null )
                    {
                        p.NowWinF = false;//優勝TEXT　表示無し
                        // Win counts are cleared only when a champion was recorded, which is
                        // checked before Champ is cleared below. For example, a gamer with WinNum
                        // 3 is reset to 0 only if Champ was set.
                        if (GameGlobals.Champ != null )
                        {
                            p.WinNum = 0;//優勝ポイント0ﾘｾｯﾄ
                        }
                    }
                }
            }
            // Cleared after the reset loop above, because that loop reads it.
            GameGlobals.Champ = null;
            jC.SoundMgr.Play("itya");
        }
        //----------------------------------------------------
        public override void Update(GameTime aGT)
        {
            //---
            if (GameGlobals.networkSession != null && !OneceF)
            {//１回送信
                // The flag is set only inside this branch, so with no session the send is retried
                // on later updates until a session exists.
                OneceF = true;
                foreach (LocalNetworkGamer gamer in GameGlobals.networkSession.LocalGamers)
                {
                    //アバター情報を送信する
                    GameGlobals.packetWriter.Write((int)jeMesID.Ava);
                    // Each message is the jeMesID.Ava id followed by the gamer's avatar
                    // description, sent reliably.
                    GameGlobals.packetWriter.Write(gamer.SignedInGamer.Avatar.Description);
                    gamer.SendData(GameGlobals.packetWriter, SendDataOptions.Reliable);
                }
            }
            // At the start value of 360, this branch is first taken on the 361st Update. A
            // non-host stays here at zero, doing nothing more, as do all gamers when no session
            // exists.
            if (WaitCnt <= 0)
            {
                if (GameGlobals.networkSession != null)
                {
                    foreach (LocalNetworkGamer gamer in GameGlobals.networkSession.LocalGamers)
                    {
                        // Only a local host sends the start message; other gamers keep running
                        // Update without sending it.
                        if (gamer.IsHost)
                        {//ｾｯｼｮﾝを作ったプレイヤーが送信する
                            GameGlobals.packetWriter.Write((int)jeMesID.Start);
                            // The seed goes into the local SyncRand and into the packet, so gamers
                            // who build a Random from the received seed get the same sequence as
                            // the host.
                            GameGlobals.Seed = jC.Rand.Next();
                            GameGlobals.SyncRand = new Random(GameGlobals.Seed);
                            GameGlobals.packetWriter.Write(GameGlobals.Seed);
                            gamer.SendData(GameGlobals.packetWriter, SendDataOptions.Reliable);
                            // Turning off Enabled stops further Update calls for this component,
                            // so the start message is sent once; Draw keeps running while Visible
                            // stays true.
                            this.Enabled = false;
                        }
                    }
                }
            }
            else
                WaitCnt--;
            base.Update(aGT);
        }
        /// <summary>
        /// Builds the whole lobby text into one StringBuilder each frame and queues it as a single
        /// text entry.
        /// </summary>
        public override void Draw(GameTime aGT)
        {
            System.Text.StringBuilder NowStr = new System.Text.StringBuilder(200);

            bool JPF = false;
            // Japanese text is chosen only when the current culture name is exactly "ja-JP"; every
            // other culture gets English.
            if (CultureInfo.CurrentCulture.Name == "ja-JP")
                JPF = true;


            if (Guide.IsTrialMode)
            {
                if (JPF)
                    NowStr.AppendFormat("お試し版               ");
                else
                    NowStr.AppendFormat("Trial Mode               ");
            }
            //--
            if (GameGlobals.NetSessionType == NetworkSessionType.SystemLink)
                NowStr.AppendFormat("SystemLink ");
            else if (GameGlobals.NetSessionType == NetworkSessionType.PlayerMatch)
                NowStr.AppendFormat("Xbox Live Online ");
            else if (GameGlobals.NetSessionType == NetworkSessionType.Local)
                NowStr.AppendFormat("Local     ");
            // Ends the header line with the CPUNum value, followed by a blank line.
            NowStr.AppendFormat("                                    GameLV=" + GameGlobals.CPUNum.ToString() + " \n\n");
            //--

            if (GameGlobals.networkSession != null)
            {
                // Sorting by gamer Id keeps the roster order the same from frame to frame whatever
                // order AllGamers returns.
                SortedList<byte, NetworkGamer> slist = new SortedList<byte, NetworkGamer>();
                foreach (NetworkGamer gamer in GameGlobals.networkSession.AllGamers)
                {
                    slist.Add(gamer.Id, gamer);
                }
                // Starts at -1 so that after the loop it holds the index of the last roster row,
                // or stays -1 when there are no gamers.
                int cnt = -1;
                foreach (KeyValuePair<byte, NetworkGamer> kvp in slist)
                {
                    cnt++;
                    NetworkGamer gamer = kvp.Value;

                    jPlayerInit o = (jPlayerInit)gamer.Tag;
                    if (o != null)
                    {
                        // The win count comes first on each row and is left out when the gamer's
                        // Tag holds no jPlayerInit.
                        NowStr.Append("" + o.WinNum);
                    }
                    if (gamer.IsHost)
                    {
                        if (JPF)
                            NowStr.AppendFormat("勝[ホスト] ");
                        else
                            NowStr.AppendFormat("Win[Host] ");
                    }
                    else
                    {
                        if (JPF)
                            NowStr.AppendFormat("勝[ゲスト] ");
                        else
                            NowStr.AppendFormat("Win[Gest] ");
                    }
                    NowStr.AppendFormat(gamer.Gamertag);

                    //ローカルゲーマーならば

                    if (gamer.IsLocal)
                    {
                        // The privilege label appears only for gamers that cast to
                        // LocalNetworkGamer, because only those expose a SignedInGamer.
                        LocalNetworkGamer local = gamer as LocalNetworkGamer;
                        //オンラインセッション参加できるか？
                        if (local != null)
                        {
                            if (local.SignedInGamer.Privileges.AllowOnlineSessions)
                            {
                                if (JPF)
                                    NowStr.AppendFormat(" [オンライン可] ");
                                else
                                    NowStr.AppendFormat(" [Online Sessions OK] ");
                            }
                            else
                            {
                                if (JPF)
                                    NowStr.AppendFormat(" [オンライン不可] ");
                                else
                                    NowStr.AppendFormat(" [Online Sessions NG] ");
                            }
                        }
                    }

                    if (JPF)
                        NowStr.AppendFormat("ボイスチャット");
                    else
                        NowStr.AppendFormat("Voice Chat ");

                    // Voice state is talking when IsTalking, available when the gamer has voice,
                    // and none otherwise.
                    if (gamer.HasVoice)
                    {
                        if (gamer.IsTalking)
                        {
                            if (JPF)
                                NowStr.AppendFormat("中");
                            else
                                NowStr.AppendFormat("Now");
                        }
                        else
                        {
                            if (JPF)
                                NowStr.AppendFormat("可");
                            else
                                NowStr.AppendFormat("OK");
                        }
                    }
                    else
                    {
                        if (JPF)
                            NowStr.AppendFormat("なし");
                        else
                            NowStr.AppendFormat("None");
                    }
                    NowStr.AppendFormat(" \n");
                }

                // Pads the roster with placeholder rows up to maxGamers. For example, with 2
                // gamers cnt ends at 1, and with maxGamers 4 rows are added for i = 2 and 3.
                for (int i = (cnt + 1); i < GameGlobals.maxGamers; i++)
                {
                    NowStr.AppendFormat("[---------] \n");
                }
            }

            NowStr.AppendFormat("\n");

            if (Guide.IsTrialMode)
            {
                // The purchase prompt is shown at most once: the loop stops at the first gamer
                // allowed to buy content while the Guide is hidden.
                foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
                {
                    if (signedInGamer.Privileges.AllowPurchaseContent)
                    {
                        if (!Guide.IsVisible)
                        {
                            if (JPF)
                                NowStr.AppendFormat("BACKボタン(オンライン対戦可能な製品版購入) \n");
                            else
                                NowStr.AppendFormat("BACK(Buy Xbox Live Online Match) \n");
                            break;
                        }
                    }
                }
            }

            // The invite prompt appears only for a player-match session that still has a free
            // slot, where MaxGamers exceeds the current gamer count.
            if ((GameGlobals.networkSession != null) && (GameGlobals.NetSessionType == NetworkSessionType.PlayerMatch) && (GameGlobals.networkSession.MaxGamers > GameGlobals.networkSession.AllGamers.Count))
            {
                if (JPF)
                    NowStr.AppendFormat("Xボタン(友達をこのゲームに招待) \n");
                else
                    NowStr.AppendFormat("X(Invite The Friend In This Game) \n");
            }

            if (JPF)
            {
                NowStr.AppendFormat("STARTボタン(多人数プレイヤーサインイン) \n");
                NowStr.AppendFormat("Rスティック(ショット)→RT(バースト) \n");
                NowStr.AppendFormat("                   ↑        ↓            Lスティック(移動) \n");
                NowStr.AppendFormat("                  RB(リフレクト)         方向パッド(移動＆ショット) \n");
            }
            else
            {
                NowStr.AppendFormat("START(MultiPlay SignIn) \n");
                NowStr.AppendFormat("RS(Shot)→RT(Burst) \n");
                NowStr.AppendFormat("       ↑       ↓           LS(Move) \n");
                NowStr.AppendFormat("       RB(Reflect)         DPad(Move&Shot) \n");
            }

            // The wait line and WaitDrawCnt, which the constructor set to 0, appear only while at
            // least one gamer is signed in.
            if (SignedInGamer.SignedInGamers.Count != 0)
            {
                if (JPF)
                    NowStr.AppendFormat("待ってください ");
                else
                    NowStr.AppendFormat("Please Wait ");
                NowStr.Append("" + GameGlobals.WaitDrawCnt);
            }
            //---
            jC.FontDMgr.Add(new jFontBuf(jC.FontDMgr.UmeFont, NowStr.ToString(), new Vector2(100, 100), Color.White, 1.0f));
            //---
        }
    }
}
