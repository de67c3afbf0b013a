/*
 * Each game test builds a Play, which resets every static and starts the game, then drives it with
 * ticks and pad states and reads game globals and player fields to check one rule. Shot and Place
 * are the shared helpers: Shot puts a shape into play with a given push and collision group, and
 * Place pins a player at a point at rest. Since the game lives in statics, a test's setup must
 * come before its ticks and its culture change must be undone. The colour test and the object
 * manager test need no game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cmn;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Solletra;
using Xunit;

namespace Solletra.Tests
{
    /// <summary>
    /// The rules the jobs rest on, related cases together.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The shape is in play once constructed; at 331 the return value is dropped and the shape
        /// still pushes the rival.
        /// </summary>
        private static PlayerShape Shot(Vector2 position, Vector2 force, int group)
        {
            return new PlayerShape(position, GameGlobals.BlackZero, Color.White, force, group, null, 10.0f, 0.0f);
        }

        /// <summary>
        /// Zeroing the velocity as well as moving the body lets a test call this on every tick to
        /// hold a player still against pushes.
        /// </summary>
        private static void Place(jPlayer player, Vector2 position)
        {
            player.Sikaku.Body.Position = position;
            player.Sikaku.Body.LinearVelocity = Vector2.Zero;
        }

        /// <summary>
        /// A shape 60 past the edge ends on the next tick while one 60 inside stays. A remote
        /// player far outside stays until its console leaves; then one tick sets TermF and the next
        /// removes it from PlayerList.
        /// </summary>
        [Fact]
        public void ShapesEndOutsideTheBoundsButRemotePlayersOnlyOnceTheyLeft()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                // Joining before ToMatch gives the match a remote player.
                NetworkSession guest = Play.Guest("Other");
                p.ToMatch();
                Assert.Equal(640, GameGlobals.RangeX);
                Assert.Equal(360, GameGlobals.RangeY);
                float edge = GameGlobals.RangeY * GameGlobals.AScale;
                PlayerShape outside = Shot(new Vector2(0, edge + 60), Vector2.Zero, 0);
                PlayerShape inside = Shot(new Vector2(0, edge - 60), Vector2.Zero, 0);
                jPlayer other = GameGlobals.PlayerList.First(q => !q.Gamer.IsLocal);
                // Ten edges is 3600 unscaled units to the left, far past the 640 of RangeX.
                Place(other, new Vector2(-10 * edge, 0));
                p.Tick();
                Assert.True(outside.TermF);
                Assert.False(inside.TermF);
                Assert.False(other.Sikaku.TermF);

                guest.Dispose();
                p.Tick();
                Assert.True(other.Sikaku.TermF);
                p.Tick();
                Assert.DoesNotContain(other, GameGlobals.PlayerList);
            }
        }

        [Fact]
        public void BurstAndReflectLastTheirTimeThenStiffenAndShotsComeOnlyInNormal()
        {
            using (Play p = new Play())
            {
                p.ToMatch();
                jPlayer me = p.Me;
                Place(me, Vector2.Zero);
                Play.Hold(Buttons.DPadRight);
                int shots = 0;
                // The player is pinned after every tick, so only the held DPadRight changes
                // anything; ShotCnt reads 9 on three of the thirty updates.
                for (int i = 0; i < 30; i++)
                {
                    p.Tick();
                    Place(me, Vector2.Zero);
                    shots += me.ShotCnt == 9 ? 1 : 0;
                }
                Assert.Equal(3, shots);

                // The fourth argument is the right trigger, fully pulled, together with DPadRight.
                GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 1, Buttons.DPadRight));
                p.Tick();
                Assert.Equal(jeState.Burst, me.State);
                // Counting the tick that entered Burst, the state lasts 250 updates; ShotCnt never
                // reaches 9 in that time although DPadRight stays held.
                for (int i = 0; i < 249; i++)
                {
                    Place(me, Vector2.Zero);
                    p.Tick();
                    Assert.NotEqual(9, me.ShotCnt);
                }
                Assert.Equal(jeState.Burst, me.State);
                p.Tick();
                Assert.Equal(jeState.Normal, me.State);
                // Leaving Burst sets KoutyokuCnt to its maximum.
                Assert.Equal(me.KoutyokuCntMax, me.KoutyokuCnt);

                // RightShoulder is refused while that count runs: the state stays Normal for
                // KoutyokuCntMax more updates and only then becomes Dash.
                Play.Hold(Buttons.RightShoulder);
                p.Tick();
                Assert.Equal(jeState.Normal, me.State);
                for (int i = 0; i < me.KoutyokuCntMax; i++)
                {
                    Place(me, Vector2.Zero);
                    p.Tick();
                }
                Assert.Equal(jeState.Dash, me.State);
            }
        }

        [Fact]
        public void ShotsPushRivalsReflectsFreeBlocksAndBurstsKnockReflectingRivals()
        {
            using (Play p = new Play())
            {
                p.ToMatch();
                jPlayer me = p.Me, cpu = p.Cpu;
                // The player is moved 400 away so only the rival lies in the shot's path.
                Place(me, new Vector2(0, 400));
                Place(cpu, Vector2.Zero);
                Shot(new Vector2(-100, 0), new Vector2(150000, 0), 0);
                p.Tick(25);
                Assert.True(cpu.YarareCnt > 0);
                Assert.True(cpu.Sikaku.Body.LinearVelocity.X > 100);

                Play.Hold(Buttons.RightShoulder);
                Place(me, Vector2.Zero);
                Place(cpu, new Vector2(0, 400));
                // The block starts in the rival's group; a Dash player meeting it sets its group
                // to 0 and its brush to WhiteBrush.
                PlayerShape block = Shot(new Vector2(-90, 0), new Vector2(150000, 0), cpu.GID);
                p.Tick(15);
                Assert.Equal(jeState.Dash, me.State);
                Assert.Equal(0, block.Geom.CollisionGroup);
                Assert.Same(PlayerShape.WhiteBrush, block.Brush);

                Play.Hold();
                // States are set directly so a Burst rival 30 to the right meets a Dash player;
                // within two ticks the player stays in Dash but takes a hit, YarareCnt one below
                // its maximum, and is thrown left faster than 100.
                me.State = jeState.Dash;
                cpu.State = jeState.Burst;
                Place(cpu, new Vector2(30, 0));
                Place(me, Vector2.Zero);
                p.Tick(2);
                Assert.Equal(jeState.Dash, me.State);
                Assert.Equal(jPlayer.YarareCntMax - 1, me.YarareCnt);
                Assert.True(me.Sikaku.Body.LinearVelocity.X < -100);
            }
        }

        [Fact]
        public void TheGameLevelSetsHowManyCpusAndHowStrong()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                GameGlobals.CPUNum = 5;
                p.ToMatch();
                // A game level of 5 gives two CPUs at levels 4 and 5; a level of 2 gives one CPU
                // at level 2.
                Assert.Equal(new[] { 4, 5 }, GameGlobals.PlayerList.Where(q => q.AIF).Select(q => q.AILV));
                jPlayer last = GameGlobals.PlayerList.Last.Value;
                // PlayerList is a linked list; the wait ends once three players remain and some
                // player targets the last one listed.
                p.TickUntil(() => GameGlobals.PlayerList.Count == 3 && GameGlobals.PlayerList.Any(q => q.TgtPlayer == last));
            }
            using (Play p = new Play())
            {
                p.ToLobby();
                GameGlobals.CPUNum = 2;
                p.ToMatch();
                Assert.Equal(new[] { 2 }, GameGlobals.PlayerList.Where(q => q.AIF).Select(q => q.AILV));
            }
        }

        [Fact]
        public void RandomPlacesKeepTwentyApart()
        {
            using (Play p = new Play())
            {
                p.ToMatch();
                // A fixed SyncRand seed makes the 300 places the same on every run.
                GameGlobals.SyncRand = new Random(1);
                LinkedList<Vector2> places = new LinkedList<Vector2>();
                for (int i = 0; i < 300; i++)
                {
                    // Each call adds one place to the list, so later places must keep clear of all
                    // earlier ones.
                    GameGlobals.SeqMgr.InGame.RandPos(places);
                }
                Vector2[] all = places.ToArray();
                for (int i = 0; i < all.Length; i++)
                {
                    Assert.InRange(all[i].X, -1250, 1250);
                    Assert.InRange(all[i].Y, -600, 600);
                    for (int j = i + 1; j < all.Length; j++)
                    {
                        // All 44850 pairs among the 300 places are checked.
                        Assert.True((all[i] - all[j]).Length() >= 20);
                    }
                }
            }
        }

        [Fact]
        public void ACpuRoundLowersTheGameLevelButNotBelowOne()
        {
            using (Play p = new Play())
            {
                p.ToLobby();
                GameGlobals.CPUNum = 3;
                p.ToMatch();
                jPlayer me = p.Me;
                // Placing the local player far outside makes it lose the round to the CPUs.
                Place(me, new Vector2(100000, 0));
                p.TickUntil(() => GameGlobals.SeqMgr.InGame.EndF);
                // Losing to the CPUs lowers the level from 3 to 2 and records no win.
                Assert.Equal(2, GameGlobals.CPUNum);
                Assert.Equal(0, me.PI.WinNum);
                Assert.False(me.PI.NowWinF);
                // The loss message is drawn two ticks after EndF.
                p.Tick(2);
                Assert.Contains("You Were Not Able To Win \nPush The Rival Out Outside The Screen", p.Screen);

                GameGlobals.CPUNum = 1;
                // Waiting for step 0 and then for a fresh round whose InitWaitCnt is 0 means the
                // second loss happens in a round that has started.
                p.TickUntil(() => GameGlobals.SeqMgr.StepIndex == 0);
                p.TickUntil(() => GameGlobals.SeqMgr.InGame != null && GameGlobals.SeqMgr.InGame.InitWaitCnt == 0);
                Place(p.Me, new Vector2(100000, 0));
                p.TickUntil(() => GameGlobals.SeqMgr.InGame.EndF);
                // At level 1 a loss leaves the level at 1.
                Assert.Equal(1, GameGlobals.CPUNum);
            }
        }

        [Fact]
        public void PacketsAreHonouredOnlyWhereTheyBelong()
        {
            using (Play p = new Play())
            {
                // A second console hosts a session before the game reaches its lobby, and the game
                // joins it, as the gamer found under the Host tag shows.
                NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink,
                    new[] { new SignedInGamer("Host", PlayerIndex.One) }, 6, 0, null);
                host.Update();
                p.ToLobby();
                // Packet 2 arriving in the lobby leaves the step at 0.
                Play.Send(host, 2, 0);
                p.Tick();
                Assert.Equal(0, GameGlobals.SeqMgr.StepIndex);

                jPlayerInit them = (jPlayerInit)GameGlobals.networkSession.AllGamers.First(g => g.Gamertag == "Host").Tag;
                jPlayerInit mine = (jPlayerInit)GameGlobals.networkSession.LocalGamers[0].Tag;
                byte[] look = new byte[2000];
                Play.Send(host, 3, look);
                p.Tick();
                them.Ava = new jAvatar(null, them);
                // While an avatar is set, resending the unchanged 2000-byte buffer keeps it; a
                // buffer differing in its last byte clears it.
                Play.Send(host, 3, look);
                p.Tick();
                Assert.NotNull(them.Ava);
                look[1999] = 1;
                Play.Send(host, 3, look);
                p.Tick();
                Assert.Null(them.Ava);

                // Packet 4 names a gamer by id and sets that gamer's win count to 2, leaving the
                // sender's count alone.
                Play.Send(host, 4, GameGlobals.networkSession.LocalGamers[0].Id, 2, true);
                p.Tick();
                Assert.Equal(2, mine.WinNum);
                Assert.Equal(0, them.WinNum);

                // The first packet 0 sets the seed and moves the sequence from step 0 to step 2
                // within two ticks; a later one only replaces the seed.
                Play.Send(host, 0, 1234);
                p.Tick(2);
                Assert.Equal(1234, GameGlobals.Seed);
                Assert.Equal(2, GameGlobals.SeqMgr.StepIndex);
                Play.Send(host, 0, 99);
                p.Tick();
                Assert.Equal(99, GameGlobals.Seed);
                Assert.Equal(2, GameGlobals.SeqMgr.StepIndex);
                host.Dispose();
            }
        }

        [Fact]
        public void AFailedCreateFallsBackToALocalSessionAndOldSessionsAreDropped()
        {
            using (Play p = new Play())
            {
                List<SignedInGamer> signedIn = (List<SignedInGamer>)typeof(Gamer)
                    .GetField("signedInGamers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // Seven extra signed-in gamers make the session create fail, so the lobby sets
                // NoCreateF and an error message and keeps no session.
                for (int i = 0; i < 7; i++)
                {
                    signedIn.Add(new SignedInGamer("Crowd" + i, PlayerIndex.One));
                }
                p.ToLobby();
                Assert.True(GameGlobals.NoCreateF);
                Assert.Null(GameGlobals.networkSession);
                Assert.NotNull(GameGlobals.errorMessage);

                // Once six of the seven are removed, the next tick makes a session of type Local.
                signedIn.RemoveRange(1, 6);
                p.Tick();
                Assert.Equal(NetworkSessionType.Local, GameGlobals.NetSessionType);
                NetworkSession first = GameGlobals.networkSession;
                Assert.NotNull(first);

                // A large WaitDrawCnt makes the next tick reset it to 0 and drop the first session
                // for a new one.
                GameGlobals.WaitDrawCnt = 10000;
                p.Tick();
                Assert.Equal(0, GameGlobals.WaitDrawCnt);
                Assert.NotSame(first, GameGlobals.networkSession);
            }
        }

        [Fact]
        public void TheLobbyAndTheResultsSpeakJapaneseUnderJaJp()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // The culture is swapped before the game is built, and the finally block restores
                // it so later tests see the culture they started with.
                CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
                using (Play p = new Play())
                {
                    p.ToLobby();
                    Assert.Contains("お試し版", p.Screen);
                    Assert.Contains("0勝[ホスト] Player1 [オンライン可] ボイスチャットなし", p.Screen);
                    Assert.Contains("待ってください", p.Screen);
                    p.ToMatch();
                    // The CPU is sent far outside so Player1 wins, and the winner line is drawn
                    // one tick after step 3.
                    Place(p.Cpu, new Vector2(100000, 0));
                    p.TickUntil(() => GameGlobals.SeqMgr.StepIndex == 3);
                    p.Tick();
                    Assert.Contains("勝者 Player1", p.Screen);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ColoursComeFromHueLightnessAndSaturationAndRangesStayInside()
        {
            // Hue is in degrees, lightness and saturation run from 0 to 1, and channels round to
            // the nearest byte. For the pale colour, q = 0.9 + 0.5 - 0.45 = 0.95 and p = 1.8 -
            // 0.95 = 0.85, so red is 242 and the others 217; with saturation 0 every channel is
            // 0.25 * 255, rounded to 64.
            Color red = jC.getRGBColorFromHLS(0, 0.5f, 1);
            Color green = jC.getRGBColorFromHLS(120, 0.5f, 1);
            Color blue = jC.getRGBColorFromHLS(240, 0.5f, 1);
            Color pale = jC.getRGBColorFromHLS(0, 0.9f, 0.5f);
            Color gray = jC.getRGBColorFromHLS(200, 0.25f, 0);
            Assert.Equal(new Color(255, 0, 0), red);
            Assert.Equal(new Color(0, 255, 0), green);
            Assert.Equal(new Color(0, 0, 255), blue);
            Assert.Equal(new Color(242, 217, 217), pale);
            Assert.Equal(new Color(64, 64, 64), gray);
            Random random = new Random(3);
            // A thousand seeded draws check that NextF stays below 1 and Range stays within its
            // bounds.
            for (int i = 0; i < 1000; i++)
            {
                Assert.InRange(jC.NextF(random), 0f, 0.99999f);
                Assert.InRange(jC.Range(random, -10.1f, 10.1f), -10.1f, 10.1f);
            }
        }

        [Fact]
        public void AButtonIsPressedOnlyOnTheUpdateItGoesDown()
        {
            using (Play p = new Play())
            {
                // With A held, the first tick reports a press for any pad and for pad one but not
                // pad two; the next tick with A still held reports none, nor does the release.
                Play.Hold(Buttons.A);
                p.Tick();
                Assert.True(jC.InputMgr.IsButtonPress(Buttons.A));
                Assert.True(jC.InputMgr.IsButtonPress(PlayerIndex.One, Buttons.A));
                Assert.False(jC.InputMgr.IsButtonPress(PlayerIndex.Two, Buttons.A));
                p.Tick();
                Assert.False(jC.InputMgr.IsButtonPress(Buttons.A));
                Play.Hold();
                p.Tick();
                Assert.False(jC.InputMgr.IsButtonPress(Buttons.A));
            }
        }

        /// <summary>
        /// Counts its updates and ends; on its first update it makes a child that points back to
        /// it, so the child never makes another.
        /// </summary>
        private class Probe : jObj
        {
            public int Updates, Terms;
            public Probe Child;

            public override void Update()
            {
                Updates++;
                if (Child == null && Updates == 1)
                {
                    Child = new Probe { Child = this };
                }
            }

            public override void Term()
            {
                Terms++;
            }
        }

        [Fact]
        public void TheObjectManagerEndsObjectsOnce()
        {
            // No Play is built, so Reset is called directly to empty the object manager's statics.
            Play.Reset();
            Probe first = new Probe();
            // The child made during the parent's update is updated in the same pass.
            jObjMgr.Update();
            Assert.Equal(1, first.Updates);
            Assert.Equal(1, first.Child.Updates);
            first.TermF = true;
            // The first of these updates still updates the flagged object once more and ends it
            // once; the second touches it no more, while the child goes on updating.
            jObjMgr.Update();
            jObjMgr.Update();
            Assert.Equal(1, first.Terms);
            Assert.Equal(2, first.Updates);
            Assert.Equal(3, first.Child.Updates);
            // After Term, the child is ended once and a further Update no longer reaches it.
            jObjMgr.Term();
            jObjMgr.Update();
            Assert.Equal(1, first.Child.Terms);
            Assert.Equal(3, first.Child.Updates);
        }
    }
}
