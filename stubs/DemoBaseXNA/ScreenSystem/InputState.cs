/*
 * A small stand-in for Farseer Physics 2's DemoBaseXNA sample framework: pad one's state this
 * frame and last frame, so a screen can tell a new press from a held button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DemoBaseXNA.ScreenSystem
{
    public class InputState
    {
        public GamePadState CurrentGamePadState { get; private set; }
        public GamePadState LastGamePadState { get; private set; }

        /// <summary>
        /// Moves this frame's state to last frame's and reads pad one again.
        /// </summary>
        public void Update()
        {
            LastGamePadState = CurrentGamePadState;
            CurrentGamePadState = GamePad.GetState(PlayerIndex.One);
        }

        /// <summary>
        /// True when the button is down this frame and was up last frame.
        /// </summary>
        public bool IsNewButtonPress(Buttons button)
        {
            return CurrentGamePadState.IsButtonDown(button) && !LastGamePadState.IsButtonDown(button);
        }
    }
}
