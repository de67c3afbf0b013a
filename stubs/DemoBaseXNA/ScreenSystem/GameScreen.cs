/*
 * A small stand-in for Farseer Physics 2's DemoBaseXNA sample framework: the base of a screen in
 * the ScreenManager's stack. Update steps the screen's PhysicsSimulator, when it has one, by the
 * frame's elapsed seconds; the other methods do nothing until a screen overrides them.
 */
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;

namespace DemoBaseXNA.ScreenSystem
{
    public abstract class GameScreen
    {
        public ScreenManager ScreenManager { get; internal set; }
        public PhysicsSimulator PhysicsSimulator { get; set; }
        public PhysicsSimulatorView PhysicsSimulatorView { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void LoadContent()
        {
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (PhysicsSimulator != null)
            {
                PhysicsSimulator.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        public virtual void HandleInput(InputState input)
        {
        }
    }
}
