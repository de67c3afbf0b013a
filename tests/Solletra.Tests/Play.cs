using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cmn;
using FarseerGames.SimpleSamplesXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Solletra;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solletra.Tests
{
    /// <summary>
    /// The game as Program starts it, ticked by hand, with pad one pressed through GamePad.SetState.
    /// Every static the game and the stand-ins keep starts afresh for each test.
    /// </summary>
    public class Play : IDisposable
    {
        public readonly FarseerPhysicsGame Game;

        public Play()
        {
            Reset();
            Game = new FarseerPhysicsGame();
        }

        public static void Reset()
        {
            if (GameGlobals.networkSession != null)
            {
                GameGlobals.networkSession.Dispose();
            }
            Restart(typeof(GameGlobals));
            Restart(typeof(jObjMgr));
            Clear(typeof(Gamer), "signedInGamers");
            Clear(typeof(NetworkSession), "sessions");
            SetPaid(false);
            jC.Rand = new Random(7);
            for (int i = 0; i < 4; i++)
            {
                GamePad.SetState((PlayerIndex)i, new GamePadState());
            }
            MediaPlayer.Stop();
        }

        private static readonly Dictionary<FieldInfo, object> firstValues = new Dictionary<FieldInfo, object>();

        /// <summary>
        /// Every static field back to the value it had before the first test; a collection or
        /// packet buffer is made anew.
        /// </summary>
        private static void Restart(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (field.IsLiteral)
                {
                    continue;
                }
                if (!firstValues.ContainsKey(field))
                {
                    firstValues[field] = field.GetValue(null);
                }
                object first = firstValues[field];
                field.SetValue(null, first == null || field.FieldType.IsValueType ? first : Activator.CreateInstance(field.FieldType));
            }
        }

        private static void Clear(Type type, string list)
        {
            ((System.Collections.IList)type.GetField(list, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        /// <summary>
        /// The billing stand-in answers unpaid; only a test makes it paid.
        /// </summary>
        public static void SetPaid(bool paid)
        {
            typeof(Guide).GetField("purchased", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, paid);
        }

        public string Screen
        {
            get { return SpriteBatch.FrameText; }
        }

        public void Tick(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Game.Tick();
            }
        }

        /// <summary>
        /// Ticks until the condition holds, at most 2000 updates.
        /// </summary>
        public void TickUntil(Func<bool> condition)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < 2000, "the game did not get there");
                Tick();
            }
        }

        public static void Hold(params Buttons[] buttons)
        {
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));
        }

        /// <summary>
        /// Pad one's buttons go down for one update and up for the next.
        /// </summary>
        public void Press(params Buttons[] buttons)
        {
            Hold(buttons);
            Tick();
            Hold();
            Tick();
        }

        /// <summary>
        /// Solletra from the menu, then A on the title: the intro movie, a placeholder with no
        /// length, ends on the next update and the lobby opens; Player1 signs in and hosts.
        /// </summary>
        public void ToLobby()
        {
            Tick();
            Press(Buttons.A);
            Press(Buttons.A);
            Tick(3);
        }

        /// <summary>
        /// The lobby's 360 updates, then the match's 120 updates of waiting.
        /// </summary>
        public void ToMatch()
        {
            if (GameGlobals.SeqMgr == null)
            {
                ToLobby();
            }
            TickUntil(() => GameGlobals.SeqMgr.InGame != null);
            Tick(121);
        }

        public jPlayer Me
        {
            get { return GameGlobals.PlayerList.First(p => p.LocalGamer != null); }
        }

        public jPlayer Cpu
        {
            get { return GameGlobals.PlayerList.First(p => p.AIF); }
        }

        /// <summary>
        /// A second console in this process, joined to the session the game is in.
        /// </summary>
        public static NetworkSession Guest(string gamertag)
        {
            SignedInGamer[] gamers = { new SignedInGamer(gamertag, PlayerIndex.One) };
            using (AvailableNetworkSessionCollection found = NetworkSession.Find(GameGlobals.NetSessionType, gamers, null))
            {
                NetworkSession session = NetworkSession.Join(found[0]);
                session.Update();
                return session;
            }
        }

        public static void Send(NetworkSession from, params object[] values)
        {
            PacketWriter writer = new PacketWriter();
            foreach (object value in values)
            {
                if (value is int) writer.Write((int)value);
                if (value is byte) writer.Write((byte)value);
                if (value is bool) writer.Write((bool)value);
                if (value is float) writer.Write((float)value);
                if (value is char) writer.Write((char)value);
                if (value is Vector2) writer.Write((Vector2)value);
                if (value is byte[]) writer.Write((byte[])value);
            }
            from.LocalGamers[0].SendData(writer, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Hands every packet waiting for the console's first gamer to the reader, after its id.
        /// </summary>
        public static void Receive(NetworkSession session, Action<int, PacketReader> read)
        {
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            while (session.LocalGamers[0].IsDataAvailable)
            {
                session.LocalGamers[0].ReceiveData(reader, out sender);
                read(reader.ReadInt32(), reader);
            }
        }

        public void Dispose()
        {
            Game.Dispose();
            Reset();
        }
    }
}
