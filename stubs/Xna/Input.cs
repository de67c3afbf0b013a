/*
 * Stand-in for XNA Framework 3.1's game pads. Pad states are set with GamePad.SetState; while
 * standard input is a terminal, its keys are pad one (TerminalPad). Pads two to four are not
 * connected until a state is set for them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Buttons keeps XNA's flag values for the nine buttons it lists and lacks the rest, such as B,
    /// Y and the left shoulder, so code naming those does not compile here, and GamePadButtons
    /// reads only the right shoulder.
    /// </summary>
    [Flags]
    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        RightShoulder = 512,
        A = 4096,
        X = 16384
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct GamePadButtons
    {
        internal Buttons Held;

        public ButtonState RightShoulder
        {
            get { return (Held & Buttons.RightShoulder) != 0 ? ButtonState.Pressed : ButtonState.Released; }
        }
    }

    public struct GamePadDPad
    {
        internal Buttons Held;

        public ButtonState Up { get { return Of(Buttons.DPadUp); } }
        public ButtonState Down { get { return Of(Buttons.DPadDown); } }
        public ButtonState Left { get { return Of(Buttons.DPadLeft); } }
        public ButtonState Right { get { return Of(Buttons.DPadRight); } }

        private ButtonState Of(Buttons button)
        {
            return (Held & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left;
        public Vector2 Right;
    }

    public struct GamePadTriggers
    {
        public float Left;
        public float Right;
    }

    public struct GamePadState
    {
        private readonly Buttons buttons;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            this.buttons = 0;
            foreach (Buttons button in buttons)
            {
                this.buttons |= button;
            }
            ThumbSticks = new GamePadThumbSticks { Left = leftThumbStick, Right = rightThumbStick };
            Triggers = new GamePadTriggers { Left = leftTrigger, Right = rightTrigger };
            IsConnected = true;
        }

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }

        public GamePadButtons Buttons
        {
            get { return new GamePadButtons { Held = buttons }; }
        }

        public GamePadDPad DPad
        {
            get { return new GamePadDPad { Held = buttons }; }
        }

        public bool IsButtonDown(Buttons button)
        {
            return (buttons & button) == button;
        }
    }

    public static class GamePad
    {
        private static readonly GamePadState[] states = new GamePadState[4];

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return states[(int)playerIndex];
        }

        public static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            states[(int)playerIndex] = state;
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return states[(int)playerIndex].IsConnected;
        }
    }

    /// <summary>
    /// Turns the terminal's keys into pad one: arrows the DPad, Enter, Space or a the A button,
    /// x X, s Start, Backspace Back, r the right shoulder and t the right trigger. A key counts as
    /// held until about 0.1 s after it last arrived.
    /// </summary>
    internal static class TerminalPad
    {
        private static readonly Dictionary<Buttons, long> lastSeen = new Dictionary<Buttons, long>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static bool started;

        internal static void Start()
        {
            if (started || Console.IsInputRedirected)
            {
                return;
            }
            started = true;
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
        }

        private static void Read()
        {
            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                Buttons? button = Map(key);
                if (button != null)
                {
                    lock (lastSeen)
                    {
                        lastSeen[button.Value] = clock.ElapsedMilliseconds;
                    }
                }
            }
        }

        private static Buttons? Map(ConsoleKeyInfo key)
        {
            switch (key.Key)
            {
                case ConsoleKey.UpArrow: return Buttons.DPadUp;
                case ConsoleKey.DownArrow: return Buttons.DPadDown;
                case ConsoleKey.LeftArrow: return Buttons.DPadLeft;
                case ConsoleKey.RightArrow: return Buttons.DPadRight;
                case ConsoleKey.Enter:
                case ConsoleKey.Spacebar:
                case ConsoleKey.A: return Buttons.A;
                case ConsoleKey.X: return Buttons.X;
                case ConsoleKey.S: return Buttons.Start;
                case ConsoleKey.Backspace: return Buttons.Back;
                case ConsoleKey.R: return Buttons.RightShoulder;
                case ConsoleKey.T: return 0;
            }
            return null;
        }

        internal static void Poll()
        {
            if (!started)
            {
                return;
            }
            List<Buttons> held = new List<Buttons>();
            bool trigger = false;
            lock (lastSeen)
            {
                foreach (KeyValuePair<Buttons, long> pair in lastSeen)
                {
                    // A key stays held while its last arrival is at most 100 ms old; an entry
                    // keyed 0 comes from the T key and becomes a full right trigger instead of a
                    // button, since no Buttons flag is 0.
                    if (clock.ElapsedMilliseconds - pair.Value <= 100)
                    {
                        if (pair.Key == 0)
                        {
                            trigger = true;
                        }
                        else
                        {
                            held.Add(pair.Key);
                        }
                    }
                }
            }
            // The pad-one state is rebuilt on every poll, so anything SetState put there for pad
            // one is replaced.
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, trigger ? 1 : 0, held.ToArray()));
        }
    }
}
