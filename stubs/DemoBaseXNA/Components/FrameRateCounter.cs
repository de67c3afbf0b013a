/*
 * A small stand-in for Farseer Physics 2's DemoBaseXNA sample framework: counts the frames drawn
 * in each second of game time and draws "fps: N" in the top left corner.
 */
using System;
using DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DemoBaseXNA.Components
{
    public class FrameRateCounter : DrawableGameComponent
    {
        private readonly ScreenManager _screenManager;
        private TimeSpan _elapsed = TimeSpan.Zero;
        private int _frameCount;
        private int _frameRate;

        public FrameRateCounter(ScreenManager screenManager)
            : base(screenManager.Game)
        {
            _screenManager = screenManager;
        }

        public override void Draw(GameTime gameTime)
        {
            _frameCount++;
            _elapsed += gameTime.ElapsedGameTime;
            if (_elapsed >= TimeSpan.FromSeconds(1))
            {
                _elapsed -= TimeSpan.FromSeconds(1);
                _frameRate = _frameCount;
                _frameCount = 0;
            }
            _screenManager.SpriteBatch.Begin();
            // The stand-in SpriteBatch ignores the font, so none is loaded.
            _screenManager.SpriteBatch.DrawString(null, "fps: " + _frameRate, new Vector2(10, 10), Color.White);
            _screenManager.SpriteBatch.End();
        }
    }
}
