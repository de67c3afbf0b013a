/*
 * Runs the game's top-level flow from boot to repeated matches, and keeps the console network
 * session alive and fed. Until the A button is pressed, a pre-lobby phase draws a title and
 * controls screen. The next trigger plays the intro movie, and the one after that creates the
 * lobby and starts music. After that, each update pumps the shared session in GameGlobals, or
 * joins or creates one when none exists. It then drains incoming packets into the players'
 * jPlayerInit tags and advances StepIndex through lobby, match and results. The static session
 * handlers and the packet reader write the same globals, so StepIndex and InGame can also change
 * from received messages.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cmn;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;


using System.IO;
using System.Collections;
#endregion 


namespace Solletra
{
    //ゲームシーケンス管理クラス
    public class jSeqMgr : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// Current lobby component; it stays null until the intro phase ends, and step 0 reads its
        /// Enabled flag to decide when the match starts.
        /// </summary>
        jLoby Loby;
        /// <summary>
        /// True during the title and intro movie phase; while set, Update returns early, and no
        /// network or step logic runs.
        /// </summary>
        bool PreSyoriF=true;
        /// <summary>
        /// True while the intro movie is playing; Draw then shows only the video frame, and Update
        /// treats the movie stopping like an A press.
        /// </summary>
        bool VideoF;
        /// <summary>
        /// Reused every frame for the pulsing skip prompt, so no new Color is made per draw.
        /// </summary>
        Color nextCol = new Color(255, 255, 255, 255);
        Video video;
        VideoPlayer videoPlayer = new VideoPlayer();

        //ゲームシーン制御用変数
        public jInGame InGame;
        /// <summary>
        /// Results screen of the current round, created in step 2 and removed in step 3.
        /// </summary>
        jKekka Kekka;
        /// <summary>
        /// Sequence step: 0 lobby, 1 start match, 2 in match, 3 results. Received Start and End
        /// messages also read and advance it.
        /// </summary>
        public int StepIndex;

        /// <summary>
        /// Stays null if no local-device media source exists, which makes RandPlay fall back to the
        /// built-in music.
        /// </summary>
        MediaLibrary sampleMediaLibrary;
        ICollection<MediaSource> mediaSources;


        #region マルチプレイヤーセッション作成

        /// <summary>
        /// Registers itself as the global sequence manager and as a game component. It then loads
        /// the intro movie, picks a local music library, sets up MediaPlayer and loads the avatar
        /// and shape resources, all before the first Update.
        /// </summary>
        public jSeqMgr(Game aGame)
            : base(aGame)
        {



            GameGlobals.SeqMgr = this;
            aGame.Components.Add(this);
            // A lower UpdateOrder runs earlier, so components with an order below 50 update before
            // this one each frame.
            this.UpdateOrder = 50;

            video = GameGlobals.Screens.ContentManager.Load<Video>("Content/Movie/AUO");
            videoPlayer.IsLooped = false;

            

            // If several local-device sources are listed, the last one found wins, because each
            // match overwrites the library.
            mediaSources = MediaSource.GetAvailableMediaSources();
            foreach (MediaSource mediaSource in mediaSources)
            {
                if (mediaSource.MediaSourceType == MediaSourceType.LocalDevice)
                {
                    // Find an appropriate media source
                    this.sampleMediaLibrary = new MediaLibrary(mediaSource);
                }
            }



            MediaPlayer.Stop();
            MediaPlayer.IsVisualizationEnabled = true;
            MediaPlayer.IsShuffled = true;
            MediaPlayer.IsRepeating = false;
            // MediaPlayer volume ranges from 0 to 1, so 0.2 keeps background music quiet under the
            // game sounds.
            MediaPlayer.Volume = 0.2f;

            jAvatar.Load();
            PlayerShape.Load();

           

        }

        /// <summary>
        /// Starts either a random song from the local library or the built-in music. Roughly 1 in
        /// 100 calls, or whenever no album or song is available, it uses jC.SoundMgr.bgm.
        /// </summary>
        public void RandPlay()
        {
            if (sampleMediaLibrary == null) { MediaPlayer.Play(jC.SoundMgr.bgm); return; }
            bool bgmF = true;
            if (sampleMediaLibrary.Albums.Count >= 1)
            {
                // Random.Next's upper bound is exclusive, so with 3 albums the index is 0, 1 or 2.
                int indexAlbum = jC.Rand.Next(0, sampleMediaLibrary.Albums.Count);
                
                // The modulo test passes for 99 of every 100 remainders. A remainder of 0 drops
                // through to the built-in music even when songs exist.
                if (sampleMediaLibrary.Albums[indexAlbum].Songs.Count >= 1 && jC.Rand.Next() % 100 != 0)
                {
                    int indexSong = jC.Rand.Next(0, sampleMediaLibrary.Albums[indexAlbum].Songs.Count);
                    MediaPlayer.Play(sampleMediaLibrary.Albums[indexAlbum].Songs[indexSong]);
                    bgmF = false;

                }
            }
            if (bgmF)
            {
                MediaPlayer.Play(jC.SoundMgr.bgm);

            }
        }

        /// <summary>
        /// Event handler for when a host decides to invite the local player
        /// to join their session.
        /// </summary>
        static public void InviteAcceptedEventHandler(object sender,
                                            InviteAcceptedEventArgs e)
        {
            // Any current session is dropped first, because the shared networkSession slot can
            // hold only one session.
            if (GameGlobals.networkSession != null)
            {
                GameGlobals.networkSession.Dispose();
                GameGlobals.networkSession = null;
            }

            try
            {
                // All signed-in gamers join together. On success, the session handlers must be
                // attached at once so that GamerJoined tags every arriving gamer.
                GameGlobals.networkSession =
                    NetworkSession.JoinInvited(Gamer.SignedInGamers);

                HookSessionEvents();
            }
            catch (Exception exception)
            {
                // Failures are only recorded in the shared error text; networkSession stays null,
                // so the next Update falls back to the menu join or create logic.
                GameGlobals.errorMessage = exception.Message;
            }
        }


#endregion


        //描画
        public override void Draw(GameTime aGT)
        {
            // Draws only during the title and intro phase; after the lobby exists, the other
            // components do all the drawing.
            if (PreSyoriF)
            {
                StringBuilder jStr = new StringBuilder(200);
                jStr.AppendFormat("Skip A Button");
                // The sine maps to a gray level from 0 to 255 with a period of about 6.28 seconds.
                // At 0 s it gives 127 (0.5 × 255, truncated), and at about 1.57 s it gives 255, so
                // the prompt pulses between black and white.
                double sin = Math.Sin(jC.GTime.TotalGameTime.TotalSeconds);
                nextCol.R = (byte)((0.5 + sin * 0.5) * 255);
                nextCol.G = (byte)((0.5 + sin * 0.5) * 255);
                nextCol.B = (byte)((0.5 + sin * 0.5) * 255);
                nextCol.A = 255;
                jC.FontDMgr.Add(new jFontBuf(jC.FontDMgr.UmeFont, jStr.ToString(), new Vector2(100, 100), nextCol, 1));

                // While the movie plays, its current frame fills DestRectBai, and the method
                // returns before the title text, so the credits are hidden.
                if (VideoF)
                {
                    Texture2D videoTexture = this.videoPlayer.GetTexture();
                    GameGlobals.GameInstance.ScreenManager.SpriteBatch.Begin();
                    GameGlobals.GameInstance.ScreenManager.SpriteBatch.Draw(videoTexture, GameGlobals.GameInstance.DestRectBai, Color.White);
                    GameGlobals.GameInstance.ScreenManager.SpriteBatch.End();
                    return;
                }
                jStr = new StringBuilder(200);

                jStr.AppendFormat("アバター　アップ　オンライン v1.1 \n");
                jStr.AppendFormat("Developer TorneLix\n");
                jStr.AppendFormat("Farseer Physics Engine (Ms-PL)\n\n");

                bool jF = false;
                // Only the exact culture name ja-JP picks the Japanese instructions; every other
                // culture gets the English text.
                if (System.Globalization.CultureInfo.CurrentCulture.Name == "ja-JP") { jF = true; }

                if (jF)
                {

                    jStr.AppendFormat("ライバルを画面外へ押し出そう\n");
                    jStr.AppendFormat("ゲーム中の操作方法\n");
                    jStr.AppendFormat("STARTボタン(多人数プレイヤーサインイン) \n");
                    jStr.AppendFormat("Rスティック(ショット)→RT(バースト) \n");
                    jStr.AppendFormat("                   ↑        ↓            Lスティック(移動) \n");
                    jStr.AppendFormat("                  RB(リフレクト)         方向パッド(移動＆ショット) ");
                }
                else
                {
                    jStr.AppendFormat("Push The Rival Out Outside The Screen \n");
                    jStr.AppendFormat("Game Manual\n");
                    
                    jStr.AppendFormat("START(MultiPlay SignIn) \n");
                    jStr.AppendFormat("RS(Shot)→RT(Burst) \n");
                    jStr.AppendFormat("       ↑       ↓           LS(Move) \n");
                    jStr.AppendFormat("       RB(Reflect)         DPad(Move&Shot) ");
 

                }

                // Title, credit and control text is queued at y = 200, under the skip prompt at y
                // = 100, for the font manager to draw.
                jC.FontDMgr.Add(new jFontBuf(jC.FontDMgr.UmeFont, jStr.ToString(), new Vector2(100, 200), Color.White, 1));


            }
        }


        //アップデート
        public override void Update(GameTime aGT)
        {


            // Intro state machine: the first trigger (A) starts the movie. The second trigger,
            // either A again or the movie reaching Stopped, ends it, creates the lobby and starts
            // music.
            if(PreSyoriF)
            {
                bool jPF = false;

                    if(jC.InputMgr.IsButtonPress(Buttons.A))
                    {
                        jPF = true;
                    }

                    // Checked only while VideoF is set; before the movie starts, the player state
                    // is also Stopped and would otherwise trigger at once.
                    if (VideoF&& videoPlayer.State == MediaState.Stopped)
                    {
                        jPF = true;

                    }

                    if (jPF)
                    {
                        if (!VideoF)
                        {
                            this.videoPlayer.Play(this.video);
                            this.videoPlayer.Volume = 1;
                            VideoF = true;

                        }
                        else
                        {
                            VideoF = false;
                            this.videoPlayer.Stop();
                            // The lobby must exist before the early return ends, because step 0
                            // reads Loby.Enabled on the first update after this phase.
                            Loby = new jLoby(GameGlobals.Game);
                            PreSyoriF = false;
                            RandPlay();
                        }
                    }
                    // Returning here keeps the session, sign-in and step logic off until the title
                    // phase is over.
                    base.Update(aGT);
                    return;


                
            }


            // Counts every update once the title phase is over. When it reaches 10000 and a
            // session exists, the session is dropped and the count restarts. For example, at 60
            // updates a second this is about 167 seconds.
            if (GameGlobals.WaitDrawCnt++ >= 10000)
            {
                if (GameGlobals.networkSession != null)
                {
                    GameGlobals.networkSession.Dispose();
                    GameGlobals.networkSession = null;
                    GameGlobals.WaitDrawCnt = 0;
                }
            }

            for (int j = 0; j < GameGlobals.maxLocalGamers; j++)
            {
                // A Start press on any of the four pads opens the sign-in guide for up to four
                // profiles, online profiles only, unless the guide is already up.
                if (jC.InputMgr.IsButtonPress((PlayerIndex)j, Buttons.Start) && !Guide.IsVisible)
                {
                    Guide.ShowSignIn(GameGlobals.maxLocalGamers, true);
                }
            }

            // Adds newly signed-in local profiles to a running session. SippaiF is set after the
            // first attempt, whether it succeeds or throws, and this block is skipped while it
            // stays set.
            if (!GameGlobals.SippaiF)
            {
                if (GameGlobals.networkSession != null)
                {
                    foreach (SignedInGamer local in Gamer.SignedInGamers)
                    {
                        bool jF = false;
                        foreach (LocalNetworkGamer gamer in GameGlobals.networkSession.LocalGamers)
                        {
                            if (gamer.SignedInGamer == local)
                            {
                                jF = true;
                                break;
                            }

                        }
                        // System link and local sessions accept any profile; a player-match
                        // session needs the profile's AllowOnlineSessions privilege.
                        if (GameGlobals.NetSessionType == NetworkSessionType.SystemLink || GameGlobals.NetSessionType == NetworkSessionType.Local || local.Privileges.AllowOnlineSessions)
                        {

                            if (!jF)
                            {
                                //マルチプレイ参加中の場合、サインイン追加時の更新实施
                                if (GameGlobals.networkSession.MaxGamers>GameGlobals.networkSession.AllGamers.Count)
                                {

                                    try
                                    {
                                        GameGlobals.networkSession.AddLocalGamer(local);
                                        GameGlobals.SippaiF = true;
                                    }
                                    catch (Exception jE)
                                    {
                                        GameGlobals.SippaiF = true;
                                        GameGlobals.errorMessage = jE.Message;

                                    }
                                }
                            }
                        }
                    }
                }
            }

            for (int j = 0; j < GameGlobals.maxLocalGamers; j++)
            {
                // An X press sends a game invite, but only from a player-match session that still
                // has room and while the guide is closed.
                if (jC.InputMgr.IsButtonPress((PlayerIndex)j, Buttons.X) && GameGlobals.networkSession != null)
                {
                    if (GameGlobals.networkSession != null && GameGlobals.NetSessionType == NetworkSessionType.PlayerMatch)
                    {
                        if (GameGlobals.networkSession.MaxGamers > GameGlobals.networkSession.AllGamers.Count && !Guide.IsVisible)
                        {
                            Guide.ShowGameInvite((PlayerIndex)j, null);

                        }
                    }
                }
            }
            // In trial mode, a Back press by a profile allowed to buy content opens the
            // Marketplace for that pad.
            if (Guide.IsTrialMode)
            {
                foreach (SignedInGamer local in Gamer.SignedInGamers)
                {
                    if (local.Privileges.AllowPurchaseContent)
                    {
                        if (jC.InputMgr.IsButtonPress(local.PlayerIndex, Buttons.Back) && !Guide.IsVisible)
                        {
                            Guide.ShowMarketplace(local.PlayerIndex);
                        }
                    }
                }

            }

            if (GameGlobals.networkSession != null)
            {
                try
                {
                    // Pumps the session so that join, leave and data events are raised this frame.
                    // Any exception disposes the session and clears it, and the next update then
                    // tries to join or create again.
                    GameGlobals.networkSession.Update();




                    // The null check is repeated because the SessionEnded handler, fired during
                    // Update, can already have disposed the session and cleared it.
                    if (GameGlobals.networkSession != null && GameGlobals.networkSession.SessionState == NetworkSessionState.Ended)
                    {
                        GameGlobals.networkSession.Dispose();
                        GameGlobals.networkSession = null;

                    }
                }
                catch (Exception ex)
                {
                    GameGlobals.errorMessage = ex.Message;

                    GameGlobals.networkSession.Dispose();
                    GameGlobals.networkSession = null;
                }
            }
            else
            {
                // With no session, this searches for one or creates one, provided networking is
                // enabled.
                UpdateMenuScreen();
            }



            // Incoming packets are read every update, after the session is pumped, so messages
            // received this frame are handled before the step switch below.
            UpdateNetworkSession();


            switch (StepIndex)
            {
                // Waits for the lobby to disable itself. A received Start message can also move
                // the step from 0 to 1 directly.
                case 0:
                    if (!Loby.Enabled)
                    {
                        StepIndex++;
                    }
                    break;
                case 1:
                    // Removing the lobby from the components before creating the match stops it
                    // updating and drawing behind the match.
                    if (Loby != null)
                    {
                        GameGlobals.Game.Components.Remove(Loby);
                        Loby = null;
                    }
                    InGame = new jInGame(GameGlobals.Game);
                    StepIndex++;
                    // Music keeps playing across rounds, and a new track starts only if the
                    // previous one has finished.
                    if (MediaPlayer.State == MediaState.Stopped)
                    {
                        RandPlay();
                    }                    
                    break;
                case 2:
                    // EndF is set either by the match itself or by a received End message.
                    if (InGame.EndF)
                    {
                        Kekka = new jKekka(GameGlobals.Game);

                        StepIndex++;
                    }
                    break;
                case 3:
                    // After the results screen disables itself, both round components are removed
                    // and a fresh lobby is made, so each round starts from new objects.
                    if (!Kekka.Enabled)
                    {
                        if (InGame != null)
                        {
                            GameGlobals.Game.Components.Remove(InGame);
                            InGame = null;
                        }
                        if (Kekka != null)
                        {
                            GameGlobals.Game.Components.Remove(Kekka);
                            Kekka = null;
                        }
                        Loby = new jLoby(GameGlobals.Game);

                        StepIndex = 0;
                    }
                    break;
                    

            }

            base.Update(aGT);
        }



        /// <summary>
        /// Drains the packet queue of every local gamer in the session; with no session it does
        /// nothing.
        /// </summary>
        public void UpdateNetworkSession()
        {
            if (GameGlobals.networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in GameGlobals.networkSession.LocalGamers)
                {
                    ReadIncomingPackets(gamer);

                }
            }
        }

        /// <summary>
        /// Reads every queued packet for one local gamer. Each packet starts with an Int32 message
        /// id, and the fields after it must be read in the exact order the sender wrote them.
        /// </summary>
        private void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(GameGlobals.packetReader, out sender);
                // Packets from local gamers are skipped, since local state is already current; the
                // next ReceiveData overwrites the reader anyway.
                if (sender.IsLocal)
                {
                    continue;
                }



                // Each gamer's Tag holds the jPlayerInit made in GamerJoinedEventHandler; it can
                // be null for gamers whose tag is not set, so every use checks it.
                jPlayerInit jP = sender.Tag as jPlayerInit;


                jeMesID jMes = (jeMesID)GameGlobals.packetReader.ReadInt32();

                switch (jMes)
                {

                    case jeMesID.Start:
                        // Every machine seeds SyncRand from the same received value, so its random
                        // sequence matches the sender's.
                        GameGlobals.Seed = GameGlobals.packetReader.ReadInt32();
                        GameGlobals.SyncRand = new System.Random(GameGlobals.Seed);
                        // Moves from step 0 only, so repeated Start messages cannot skip past the
                        // match step.
                        if (GameGlobals.SeqMgr.StepIndex == 0)
                        {
                            GameGlobals.SeqMgr.StepIndex++;
                        }

                        break;
                    case jeMesID.Move:

                        // Move layout: position Vector2, rotation float, state char, shot Vector2,
                        // flag bool. All are read even when no player exists, so the reader stays
                        // aligned with the packet.
                        Vector2 nextPos = GameGlobals.packetReader.ReadVector2();
                        float nextRot = GameGlobals.packetReader.ReadSingle();
                        Char State = GameGlobals.packetReader.ReadChar();
                        Vector2 TamaV = GameGlobals.packetReader.ReadVector2();
                        bool TermF = GameGlobals.packetReader.ReadBoolean();


                        if (jP != null)
                        {
                            jPlayer player = jP.Player;
                            if (player != null)
                            {

                                // NextCnt is reset to SendCntMax, and the received values become
                                // the player's next targets.
                                player.NextCnt = GameGlobals.SendCntMax;
                                player.NextPos = nextPos;
                                player.NextRot = nextRot;
                                player.State = (jeState)(State);

                                player.TamaV = TamaV;
                                player.TermF = TermF;

                                if (player.Sikaku != null)
                                {
                                    // The physics body's current position, velocity, rotation and
                                    // angular velocity are copied into the Mae fields, next to the
                                    // new targets.
                                    player.MaePos = player.Sikaku.Body.Position;
                                    player.MaeVel = player.Sikaku.Body.LinearVelocity;
                                    player.MaeRot = player.Sikaku.Body.Rotation;
                                    player.MaeAV = player.Sikaku.Body.AngularVelocity;

                                }

                            }
                        }
                        break;
                    case jeMesID.End:
                        // The End payload is read and discarded; it is honoured only while the
                        // match is running, step 2.
                        GameGlobals.packetReader.ReadInt32();

                        if (GameGlobals.SeqMgr.StepIndex == 2)
                        {

                            if (GameGlobals.SeqMgr.InGame != null)
                            {
                                GameGlobals.SeqMgr.InGame.EndF = true;
                            }
                        }
                        break;
                    case jeMesID.Ava:
                        {
                            // Reads exactly 2000 bytes of avatar description. The stored copy is
                            // compared byte by byte, and only a new or changed description
                            // replaces ADD and clears Ava.
                            byte[] jB=GameGlobals.packetReader.ReadBytes(2000);
                            if(jP!=null)
                            {
                            int jI=-1;
                            bool jF=false;
                            if (jP.ADD!=null)
                            {
                                foreach (byte jb in jB)
                                {
                                    jI++;
                                    if (jP.ADD[jI]!=jb)
                                    {
                                        jF=true;
                                        break;
                                    }
                                }


                            }
                            else
                            {
                                jF=true;
                            }

                            if(jF)
                            {
                                jP.ADD=jB;
                                jP.Ava=null;
                            }
                            }

                    break;

                        }
                    case jeMesID.Point:
                        {

                            // Point layout: gamer Id byte, win count Int32, current-win flag bool.
                            // The Id is matched against every gamer in the session, not only the
                            // sender.
                            byte ID = GameGlobals.packetReader.ReadByte();
                            int Win = GameGlobals.packetReader.ReadInt32();
                            bool NowWinF = GameGlobals.packetReader.ReadBoolean();
                            foreach (NetworkGamer gameTestSE in GameGlobals.networkSession.AllGamers)
                            {
                                if (gameTestSE.Id == ID)
                                {
                                    jPlayerInit jInitSE = gameTestSE.Tag as jPlayerInit;
                                    if (jInitSE == null)
                                    {
                                        break;
                                    }

                                    jInitSE.WinNum = Win;
                                    jInitSE.NowWinF = NowWinF;

                                    // A gamer with 5 or more wins is marked champion and stored as
                                    // the global champion. A live avatar gets a random animation
                                    // preset from 0 to 30, because of the modulo 31.
                                    if (jInitSE.WinNum >= 5)
                                    {
                                        if (jInitSE.Player != null)
                                        {
                                            jInitSE.Player.ChampionF = true;
                                            GameGlobals.Champ = jInitSE.Player;
                                            if (jInitSE.Ava != null)
                                            {
                                                jInitSE.Ava.SetAnim((AvatarAnimationPreset)(jC.Rand.Next() % 31));

                                            }
                                        }
                                    }

                                    break;

                                }
                            }

                        }
                        break;

                }
            }

        }

       
            /// <summary>
            /// Runs only while the game window is active and networking is not turned off by
            /// NoNetF. With no profile signed in it shows sign-in; otherwise it tries to join and
            /// creates a session if joining leaves none.
            /// </summary>
            private void UpdateMenuScreen()
        {

            if (GameGlobals.Game.IsActive&&!GameGlobals.NoNetF)
            {



                if (Gamer.SignedInGamers.Count == 0)
                {
                    // If there are no locally signed in gamers, we cannot proceed.
                    // Show the guide so the user can sign in.
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowSignIn(GameGlobals.maxLocalGamers, true);
                        return;
                    }
                }

                else
                {
                    // JOIN (potentially) EXISTING SYSTEM LINK SESSION
                    JoinSession();

                    // If we didn't join we need to create one
                    if (GameGlobals.networkSession == null)
                    {
                        CreateSession();
                    }
                }

            }
        }

        /// <summary>
        /// Searches for sessions of the chosen type and joins one picked at random. If none are
        /// found it only records a message and returns, and the caller then creates a session.
        /// </summary>
        private void JoinSession()
        {
            // Search for sessions.
            try
            {
                GameGlobals.NetSessionType = NetworkSessionType.PlayerMatch;
                bool jF = false;
                foreach (SignedInGamer local in Gamer.SignedInGamers)
                {
                    if (!local.Privileges.AllowOnlineSessions)
                    {
                        jF = true;
                        break;
                    }
                }
                // Trial mode, or any signed-in profile without online privileges, switches the
                // search to system link.
                if (Guide.IsTrialMode || jF)
                {
                    GameGlobals.NetSessionType = NetworkSessionType.SystemLink;
                }

                using (AvailableNetworkSessionCollection available = NetworkSession.Find(GameGlobals.NetSessionType,
                                                       Gamer.SignedInGamers, null))
                {

                    if (available.Count == 0)
                    {
                        GameGlobals.errorMessage = "No network sessions found.";
                        return;
                    }
                    //サービスから取得サインイン情報を使ってネットワークセッションに送る
                    int jNum = jC.Rand.Next(0, available.Count);
                    // The index is picked at random from the sessions found, so with 3 found it is
                    // 0, 1 or 2.
                    GameGlobals.networkSession = NetworkSession.Join(available[jNum]);



                    HookSessionEvents();
                }
                    
            }
            catch (Exception jE)
            {
                // If anything went wrong, display the error.
                GameGlobals.errorMessage = jE.Message;

                // A session left half-made by a failed join is disposed, so that the caller's null
                // check leads to creating a new one.
                if (GameGlobals.networkSession != null)
                {
                    GameGlobals.networkSession.Dispose();
                    GameGlobals.networkSession = null;
                }
            }
        }


        /// <summary>
        /// Hosts a new session with the same type rules as joining. After any failure it sets
        /// NoCreateF, so later attempts use a local session instead.
        /// </summary>
        private void CreateSession()
        {
            
            // Create a new session?
            try
            {
                GameGlobals.NetSessionType = NetworkSessionType.PlayerMatch;

                bool jF = false;
                foreach (SignedInGamer local in Gamer.SignedInGamers)
                {
                    if (!local.Privileges.AllowOnlineSessions)
                    {
                        jF = true;
                    }
                }
                if (Guide.IsTrialMode || jF)
                {
                    GameGlobals.NetSessionType = NetworkSessionType.SystemLink;
                }
                if (GameGlobals.NoCreateF)
                {
                    GameGlobals.NetSessionType = NetworkSessionType.Local;
                }

                // Allows at most 6 gamers and no private slots, for the chosen session type.
                GameGlobals.networkSession = NetworkSession.Create(GameGlobals.NetSessionType,
                                                          Gamer.SignedInGamers,
                                                          GameGlobals.maxGamers,
                                                          0,
                                                          null);

                // Host migration and join in progress let the match go on when the host leaves and
                // let players enter mid-round.
                GameGlobals.networkSession.AllowHostMigration = true;
                GameGlobals.networkSession.AllowJoinInProgress = true;
                HookSessionEvents();
            }
            catch (Exception jE)
            {

                // If anything went wrong, display the error.
                GameGlobals.errorMessage = jE.Message;

                if (GameGlobals.networkSession != null)
                {
                    GameGlobals.networkSession.Dispose();
                    GameGlobals.networkSession = null;
                }

                // Once this is set, every later CreateSession call picks a Local session type. For
                // example, if an online create throws, the next frame's create makes a local
                // session.
                GameGlobals.NoCreateF = true;

            }
        }

        /// <summary>
        /// Must run right after networkSession is assigned, so that the gamer-join, session-end and
        /// host-change handlers see every event from that session.
        /// </summary>
        public static void HookSessionEvents()
        {
            GameGlobals.networkSession.GamerJoined += GamerJoinedEventHandler;

            GameGlobals.networkSession.SessionEnded +=SessionEndedEventHandler;

            GameGlobals.networkSession.HostChanged += EHHostChanged;


        }


        /// <summary>
        /// Tags every arriving gamer with a fresh jPlayerInit, the tag the packet reader later
        /// looks up. It then sends local avatar descriptions, each starting with the Ava message id,
        /// reliably.
        /// </summary>
        public static void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {




            // Create a jPlayerInit instance for the new gamer, and use the Tag
            // property to store a reference to this object.
            jPlayerInit PI = new jPlayerInit();
            e.Gamer.Tag = PI;

            if (GameGlobals.networkSession != null)
            {

                //SendInit
                if (e.Gamer.IsLocal == false)
                {
                    foreach (LocalNetworkGamer local in GameGlobals.networkSession.LocalGamers)
                    {


                        GameGlobals.packetWriter.Write((int)jeMesID.Ava);
                        GameGlobals.packetWriter.Write(local.SignedInGamer.Avatar.Description);

                        local.SendData(GameGlobals.packetWriter, SendDataOptions.Reliable, e.Gamer);
                    }

                }
                else
                {
                    LocalNetworkGamer LocalGamer = e.Gamer as LocalNetworkGamer;


                    if (LocalGamer != null)
                    {
                        GameGlobals.packetWriter.Write((int)jeMesID.Ava);
                        GameGlobals.packetWriter.Write(LocalGamer.SignedInGamer.Avatar.Description);

                        LocalGamer.SendData(GameGlobals.packetWriter, SendDataOptions.Reliable);
                    }

                }
            }
        }


        public static void EHHostChanged(object sender, HostChangedEventArgs h)
        {
            
        }


        /// <summary>
        /// Event handler notifies us when the network session has ended.
        /// </summary>
        public static void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {

            // Records why the session ended and clears the shared slot, so the next update falls
            // back to the join or create logic.
            GameGlobals.errorMessage = e.EndReason.ToString();
            GameGlobals.networkSession.Dispose();
            GameGlobals.networkSession = null;
        }
    }
}
