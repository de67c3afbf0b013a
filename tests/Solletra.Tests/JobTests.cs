/*
 * Drives the game through a Play harness with one xUnit fact per job. Each test creates a Play in
 * a using block and advances frames with Tick, Press, Hold or the ToLobby and ToMatch shortcuts.
 * It then asserts on the drawn screen text, the static GameGlobals state or the XNA stub state.
 * Other consoles are imitated by NetworkSession objects in the same process. These are created
 * directly or through Play.Guest, fed packets with Play.Send and drained with Play.Receive. The
 * stub's Find lists every open session in the process, so each test disposes the guest, host or
 * inviter sessions it opens before it ends.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cmn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Solletra;
using Xunit;

namespace Solletra.Tests
{
    /// <summary>
    /// One test a job of shared/jobs.md, through the game as Program starts it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void J01_StartShowsTheMenuAndTheFrameRateAtTheFixedStep()
        {
            using (Play p = new Play())
            {
                // At a 17 ms step, one second holds about 58.8 frames, so the counter may read 58
                // or 59. The 61 ticks (1037 ms) run past one full second so a first count exists.
                p.Tick(61);
                Assert.Equal(TimeSpan.FromMilliseconds(17), p.Game.TargetElapsedTime);
                Assert.Contains("> Solletra", p.Screen);
                Assert.Contains("  Exit", p.Screen);
                Assert.Matches("fps: 5[89]", p.Screen);
            }
        }

        [Fact]
        public void J02_ExitEndsTheProgram()
        {
            using (Play p = new Play())
            {
                p.Tick();
                p.Press(Buttons.DPadDown);
                Assert.Contains("> Exit", p.Screen);
                p.Press(Buttons.A);
                // Run is started on a worker thread. Wait returns false if Run has not returned
                // within 5000 ms, so a game that ignores the Exit choice fails the test instead of
                // hanging it.
                Assert.True(Task.Run(() => p.Game.Run()).Wait(5000));
            }
        }

        [Fact]
        public void J03_SolletraOpensTheTitle()
        {
            using (Play p = new Play())
            {
                p.Tick();
                p.Press(Buttons.A);
                Assert.Same(p.Game.ScreenManager, GameGlobals.Screens);
                Assert.NotNull(GameGlobals.GameInstance.PhysicsSimulator);
                Assert.NotNull(GameGlobals.SeqMgr);
                Assert.NotNull(GameGlobals.GameInstance.RenderTgtDiv);
                Assert.NotNull(GameGlobals.GameInstance.texture);
                Assert.Contains("Skip A Button", p.Screen);
                Assert.Contains("Developer TorneLix", p.Screen);
                Assert.Contains("START(MultiPlay SignIn)", p.Screen);
                // The culture is ja-JP for exactly one Tick and is then restored. So the controls
                // text drawn in that frame is expected in Japanese, while the following asserts
                // run under the old culture.
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
                p.Tick();
                CultureInfo.CurrentCulture = culture;
                Assert.Contains("ゲーム中の操作方法", p.Screen);
            }
        }

        [Fact]
        public void J04_TheIntroPlaysThenTheLobbyOpensWithMusic()
        {
            // HOME is saved here and restored in finally because the test relies on the stub's
            // media library looking up the Music folder under HOME. The first game sees an empty
            // home; the second sees one holding Music/Album/Song.mp3.
            string home = Environment.GetEnvironmentVariable("HOME");
            string empty = Directory.CreateTempSubdirectory().FullName;
            string library = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(library, "Music", "Album"));
            File.WriteAllBytes(Path.Combine(library, "Music", "Album", "Song.mp3"), new byte[0]);
            try
            {
                Environment.SetEnvironmentVariable("HOME", empty);
                using (Play p = new Play())
                {
                    p.Tick();
                    p.Press(Buttons.A);
                    // While A stays held, the intro is on screen with no music playing. Releasing
                    // every button and ticking once more opens the lobby, and only then does a
                    // song start.
                    Play.Hold(Buttons.A);
                    p.Tick();
                    Assert.Contains("Skip A Button", p.Screen);
                    Assert.DoesNotContain("Developer", p.Screen);
                    Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                    Play.Hold();
                    p.Tick();
                    Assert.Single(p.Game.Components.OfType<jLoby>());
                    // With no albums found, the song started must be the very object held in
                    // jC.SoundMgr.bgm.
                    Assert.Same(jC.SoundMgr.bgm, MediaPlayer.ActiveSong);
                }
                Environment.SetEnvironmentVariable("HOME", library);
                using (Play p = new Play())
                {
                    p.ToLobby();
                    // With one album holding Song.mp3, the lobby plays that file, which the stub's
                    // Album names without its extension.
                    Assert.Equal("Song", MediaPlayer.ActiveSong.Name);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        [Fact]
        public void J05_ProfilesSignInAndJoinOrMakeASession()
        {
            using (Play p = new Play())
            {
                // A system-link session that exists before the game reaches the lobby is found and
                // joined instead of a new one being made. That is why the game's gamer is not the
                // host and the session counts two gamers.
                NetworkSession other = NetworkSession.Create(NetworkSessionType.SystemLink,
                    new[] { new SignedInGamer("Other", PlayerIndex.One) }, 6, 0, null);
                p.ToLobby();
                Assert.Equal("Player1", Gamer.SignedInGamers[0].Gamertag);
                Assert.False(GameGlobals.networkSession.LocalGamers[0].IsHost);
                Assert.Equal(2, GameGlobals.networkSession.AllGamers.Count);

                // Once the only other gamer leaves, the game is given three ticks to end up
                // hosting, still on system link.
                other.Dispose();
                p.Tick(3);
                Assert.True(GameGlobals.networkSession.LocalGamers[0].IsHost);
                Assert.Equal(NetworkSessionType.SystemLink, GameGlobals.NetSessionType);

                // Start in the lobby must add a second local profile to the same session rather
                // than replace the first.
                p.Press(Buttons.Start);
                Assert.Equal(2, GameGlobals.networkSession.LocalGamers.Count);
                Assert.Equal("Player2", GameGlobals.networkSession.LocalGamers[1].Gamertag);
            }
        }

        [Fact]
        public void J06_TheLobbyListsTheGamersAndTheControls()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                NetworkSession guest = Play.Guest("Other");
                p.Tick();
                // The screen is split into lines and compared exactly, trailing spaces included,
                // so any spacing change in the lobby drawing breaks these asserts.
                string[] lines = p.Screen.Split('\n');
                Assert.Matches("^Trial Mode +SystemLink +GameLV=1 $", lines[0]);
                Assert.Equal("0Win[Host] Player1 [Online Sessions OK] Voice Chat None ", lines[2]);
                Assert.Equal("0Win[Gest] OtherVoice Chat None ", lines[3]);
                Assert.Equal(4, lines.Count(l => l == "[---------] "));
                Assert.Contains("BACK(Buy Xbox Live Online Match) ", lines);
                // In trial mode the invite hint is absent; J13 expects it once the game is paid
                // for.
                Assert.DoesNotContain("X(Invite The Friend In This Game) ", lines);
                Assert.Contains("       RB(Reflect)         DPad(Move&Shot) ", lines);
                Assert.Matches("^Please Wait [0-9]+$", lines.First(l => l.StartsWith("Please")));
                guest.Dispose();
            }
        }

        [Fact]
        public void J07_TheHostStartsTheRoundWithANewSeed()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                NetworkSession guest = Play.Guest("Other");
                p.ToMatch();
                Assert.Equal(2, GameGlobals.SeqMgr.StepIndex);
                Assert.Empty(p.Game.Components.OfType<jLoby>());
                int avatars = 0, starts = 0, seed = 0;
                // Each packet waiting for the guest reaches the callback with its id and a reader.
                // Exactly one avatar packet (id 3) and one start packet (id 0) must arrive, and
                // the start packet's Int32 must equal the seed the host chose.
                Play.Receive(guest, (id, reader) =>
                {
                    if (id == 3) avatars++;
                    if (id == 0) { starts++; seed = reader.ReadInt32(); }
                });
                Assert.Equal(1, avatars);
                Assert.Equal(1, starts);
                Assert.Equal(GameGlobals.Seed, seed);
                guest.Dispose();
            }
        }

        [Fact]
        public void J08_TheMatchPlaysEveryGamerAgainstCpuRivals()
        {
            using (Play p = new Play())
            {
                // With no guest, the match holds the game's own player and one CPU rival.
                p.ToMatch();
                Assert.True(GameGlobals.CpuControlled);
                Assert.Equal(2, GameGlobals.PlayerList.Count);
                Assert.True((p.Me.Sikaku.Body.Position - p.Cpu.Sikaku.Body.Position).Length() >= 20);
                Assert.Equal(jC.getRGBColorFromHLS(0, 0.9f, 0.5f), p.Me.TamaCol);
                Assert.Equal(jC.getRGBColorFromHLS(60, 0.9f, 0.5f), p.Cpu.TamaCol);

                // Holding right for 20 ticks must move the player more than 20 units and shorten
                // the camera distance. The player count staying at 2 shows nobody was pushed out.
                float len = GameGlobals.CameraLen;
                float x = p.Me.Sikaku.Body.Position.X;
                Play.Hold(Buttons.DPadRight);
                p.Tick(20);
                Assert.True(GameGlobals.CameraLen < len);
                Assert.True(p.Me.Sikaku.Body.Position.X > x + 20);
                Assert.Equal(2, GameGlobals.PlayerList.Count);

                // In XNA's argument order this is a fully pulled right trigger with both sticks
                // centred, which must switch the player to Burst.
                GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1));
                p.Tick();
                Assert.Equal(jeState.Burst, p.Me.State);
            }
            using (Play p = new Play())
            {
                NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink,
                    new[] { new SignedInGamer("Other", PlayerIndex.One) }, 6, 0, null);
                p.ToLobby();
                host.Dispose();
                // The round here is built directly with new jInGame rather than started from the
                // lobby, so SyncRand is given a fixed seed by hand.
                GameGlobals.SyncRand = new Random(1);
                // No Tick runs between the host leaving and the round being built, so the jInGame
                // constructor itself must cope. It still fields two players and leaves
                // networkSession null.
                new jInGame(p.Game);
                Assert.Equal(2, GameGlobals.PlayerList.Count);
                Assert.Null(GameGlobals.networkSession);
            }
        }

        [Fact]
        public void J09_PacketsFromAnotherConsoleDriveItsPlayer()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                NetworkSession guest = Play.Guest("Other");
                p.ToMatch();
                Assert.False(GameGlobals.CpuControlled);
                jPlayer other = GameGlobals.PlayerList.First(q => q.Gamer != null && !q.Gamer.IsLocal);

                // The guest sends three packets: id 1 with position, rotation, state as a char,
                // shot vector and a bool; id 3 with a 2000-byte look; and id 4 with a byte, a win
                // count and a bool. A single Tick must apply all three to the remote player.
                Play.Send(guest, 1, new Vector2(100, 50), 0.5f, (char)jeState.Dash, new Vector2(1, 0), false);
                byte[] look = new byte[2000];
                look[0] = 1;
                Play.Send(guest, 3, look);
                Play.Send(guest, 4, (byte)1, 3, true);
                p.Tick();
                Assert.Equal(new Vector2(100, 50), other.NextPos);
                Assert.Equal(0.5f, other.NextRot);
                Assert.Equal(jeState.Dash, other.State);
                Assert.Equal(new Vector2(1, 0), other.TamaV);
                Assert.Equal(look, other.PI.ADD);
                Assert.Null(other.PI.Ava);
                Assert.Equal(3, other.PI.WinNum);

                int moves = 0;
                // The guest's inbox is emptied first so that only packets sent during the coming
                // ticks are counted.
                Play.Receive(guest, (id, reader) => { });
                // Exactly four id 1 packets are expected, one for every SendCntMax + 1 ticks. For
                // example, with SendCntMax at 3, 16 ticks would give 4 moves.
                p.Tick((GameGlobals.SendCntMax + 1) * 4);
                Play.Receive(guest, (id, reader) => moves += id == 1 ? 1 : 0);
                Assert.Equal(4, moves);

                // An id 2 packet from the guest must end the round on this console at its next
                // Tick.
                Play.Send(guest, 2, 0);
                p.Tick();
                Assert.True(GameGlobals.SeqMgr.InGame.EndF);
                guest.Dispose();
            }
        }

        [Fact]
        public void J10_TheLastGamerWinsTheRound()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                NetworkSession guest = Play.Guest("Other");
                p.ToMatch();
                // Moving the game's own player far off the field leaves the guest's player as the
                // last one. Within three ticks, the round must end with one win recorded for that
                // player.
                p.Me.Sikaku.Body.Position = new Vector2(100000, 0);
                p.Tick(3);
                Assert.True(GameGlobals.SeqMgr.InGame.EndF);
                jPlayer other = GameGlobals.PlayerList.First.Value;
                Assert.Equal(1, other.PI.WinNum);
                Assert.True(other.PI.NowWinF);

                string points = "";
                bool end = false;
                Play.Receive(guest, (id, reader) =>
                {
                    if (id == 4) points += reader.ReadByte() + ":" + reader.ReadInt32() + ":" + reader.ReadBoolean() + " ";
                    if (id == 2) end = true;
                });
                // One id 4 packet goes out per player: byte 0 with no wins and no flag, then byte
                // 1 with one win and its flag set. The round-ending id 2 packet comes with them.
                Assert.Equal("0:0:False 1:1:True ", points);
                Assert.True(end);
                guest.Dispose();
            }
        }

        [Fact]
        public void J11_TheResultsShowTheWinnerThenANewLobbyOpens()
        {
            using (Play p = new Play())
            {
                p.ToMatch();
                jPlayer me = p.Me;
                // Starting from four wins, winning this round makes the game's player champion.
                me.PI.WinNum = 4;
                p.Cpu.Sikaku.Body.Position = new Vector2(100000, 0);
                p.Tick(4);
                Assert.Same(me, GameGlobals.Champ);
                Assert.Contains("Champion!!\nPlayer1", p.Screen);
                // After the champion screen, 740 ticks must bring step 3 and 12 more return to
                // step 0. By then the round is cleared, a single new lobby exists, no results
                // component is left and the win count is back to 0.
                p.Tick(740);
                Assert.Equal(3, GameGlobals.SeqMgr.StepIndex);
                p.Tick(12);
                Assert.Equal(0, GameGlobals.SeqMgr.StepIndex);
                Assert.Null(GameGlobals.SeqMgr.InGame);
                Assert.Single(p.Game.Components.OfType<jLoby>());
                Assert.Empty(p.Game.Components.OfType<jKekka>());
                Assert.Equal(0, me.PI.WinNum);
                Assert.Contains("0Win[Host] Player1", p.Screen);
            }
        }

        [Fact]
        public void J12_EachPlayerHasAnAvatarAndCpusKeepTheirs()
        {
            using (Play p = new Play())
            {
                p.ToMatch();
                Assert.NotNull(p.Me.PI.Ava);
                jPlayerInit cpu = p.Cpu.PI;
                byte[] look = cpu.ADD;
                Assert.Equal(2000, look.Length);
                // FaceCnt is read before a Tick to check that it counts down by exactly one per
                // frame.
                int face = p.Me.PI.Ava.FaceCnt;
                p.Tick();
                Assert.Equal(face - 1, p.Me.PI.Ava.FaceCnt);

                p.Me.Sikaku.Body.Position = new Vector2(100000, 0);
                // The two waits span a full cycle of results, lobby and new round. The CPU must
                // keep the same init object and the same look bytes throughout.
                p.TickUntil(() => GameGlobals.SeqMgr.StepIndex == 0);
                p.TickUntil(() => GameGlobals.SeqMgr.InGame != null);
                Assert.Same(cpu, p.Cpu.PI);
                Assert.Same(look, p.Cpu.PI.ADD);
            }
        }

        [Fact]
        public void J13_InvitesAreJoinedAndTheMarketplaceLeavesTheTrial()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                // Back while in trial mode must leave trial mode and the system-link session type
                // unchanged.
                p.Press(Buttons.Back);
                Assert.True(Guide.IsTrialMode);
                Assert.Equal(NetworkSessionType.SystemLink, GameGlobals.NetSessionType);

                // Once the game is paid for and its session is dropped, it must open a
                // player-match session within two ticks and show the invite hint.
                Play.SetPaid(true);
                GameGlobals.networkSession.Dispose();
                GameGlobals.networkSession = null;
                p.Tick(2);
                Assert.Equal(NetworkSessionType.PlayerMatch, GameGlobals.NetSessionType);
                Assert.Contains("X(Invite The Friend In This Game) ", p.Screen);
                p.Press(Buttons.X);

                NetworkSession inviter = NetworkSession.Create(NetworkSessionType.PlayerMatch,
                    new[] { new SignedInGamer("Inviter", PlayerIndex.One) }, 6, 0, null);
                // The invite handler is called by hand with a player-match session already open.
                // The stub's JoinInvited picks the newest open player-match session, so the next
                // Tick must put the game in the inviter's session with the inviter as host.
                jSeqMgr.InviteAcceptedEventHandler(null, new InviteAcceptedEventArgs());
                p.Tick();
                Assert.Contains(GameGlobals.networkSession.AllGamers, g => g.Gamertag == "Inviter" && g.IsHost);
                inviter.Dispose();
            }
        }

        [Fact]
        public void J14_AnErrorInAnUpdateIsKeptAndTheGameGoesOn()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                // Forcing step 2 while the lobby is up makes the next update fail. The error must
                // be kept in errorMessage rather than stopping the game, and returning to step 0
                // must draw the lobby again.
                GameGlobals.SeqMgr.StepIndex = 2;
                p.Tick();
                Assert.NotNull(GameGlobals.errorMessage);
                GameGlobals.SeqMgr.StepIndex = 0;
                p.Tick();
                Assert.Contains("Player1", p.Screen);
            }
        }

        [Fact]
        public void J16_TheMessageTableHoldsTheJapaneseTexts()
        {
            // The first message entry is joined with string.Concat before searching, so the
            // sentence may be split across that entry's parts.
            Assert.Contains("ライバルを画面外へ押し出そう", string.Concat(new Melnovan.MessageTable().Messages[0]));
        }
    }
}
