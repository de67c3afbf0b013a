/*
 * Hosts the game. The constructor configures the graphics device and timing, registers the screen
 * manager, frame counter and gamer services components, adds the menu entries and hooks network
 * invites. Each update stores the current GameTime in jC.GTime before the components run and
 * catches any exception into GameGlobals.errorMessage. Each draw clears to black before the
 * components draw.
 */
using System;
using DemoBaseXNA;
using DemoBaseXNA.Components;
using DemoBaseXNA.ScreenSystem;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace FarseerGames.SimpleSamplesXNA
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class FarseerPhysicsGame : Game
    {
        private GraphicsDeviceManager _graphics;

        public FarseerPhysicsGame()
        {
            // This is set before anything else, so later code that reads GameGlobals.Game finds
            // it, such as jSolletra when it creates its jSeqMgr.
            Solletra.GameGlobals.Game = this;
            Window.Title = "Farseer Physics Engine Samples Framework";
            _graphics = new GraphicsDeviceManager(this);

            _graphics.SynchronizeWithVerticalRetrace = false;
            // Fixed 17 ms steps give about 58.8 updates per second. With vertical sync off, that
            // rate is not tied to the display refresh.
            TargetElapsedTime = new TimeSpan(0,0,0,0,17);
            IsFixedTimeStep = true;

            _graphics.IsFullScreen = true;
            _graphics.PreferredBackBufferWidth = 1280;
            _graphics.PreferredBackBufferHeight = 720;

            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += Window_ClientSizeChanged;

            ScreenManager = new ScreenManager(this);
            Components.Add(ScreenManager);

            FrameRateCounter frameRateCounter = new FrameRateCounter(ScreenManager);
            // A higher DrawOrder draws later, so the counter appears over components with a lower
            // order.
            frameRateCounter.DrawOrder = 101;
            Components.Add(frameRateCounter);

            Cmn.jC.Init(ScreenManager.Game, false, _graphics);


            // XNA's networking and avatar APIs need the gamer services component to be running.
            Components.Add(new GamerServicesComponent(this));

            ScreenManager.MainMenuScreen.AddMainMenuItem(Solletra.jSolletra.GetTitle(), new Solletra.jSolletra());

            ScreenManager.MainMenuScreen.AddMainMenuItem("Exit", null, true);

            ScreenManager.GoToMainMenu();

            NetworkSession.InviteAccepted +=
                new EventHandler<InviteAcceptedEventArgs>(Solletra.jSeqMgr.InviteAcceptedEventHandler);
        }

        public ScreenManager ScreenManager
        {
            get;
            set;
        }



        protected override void Initialize()
        {
            _graphics.ApplyChanges();
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            try
            {
                if (Cmn.jC.TimeRuler != null)
                {
                    Cmn.jC.TimeRuler.StartFrame();
                    Cmn.jC.TimeRuler.BeginMark(0, "Update", Color.Blue);
                }

                // This is assigned before base.Update, so components read the current frame's
                // time, as jAvatar.Update does for its animation step.
                Cmn.jC.GTime = gameTime;
                base.Update(gameTime);

                if (Cmn.jC.TimeRuler != null)
                {
                    Cmn.jC.TimeRuler.EndMark(0, "Update");
                }
            }
            catch (Exception e)
            {
                // Only the message is kept. The rest of this frame's update work is skipped, and
                // the game keeps running.
                Solletra.GameGlobals.errorMessage = e.Message;
            }

        }

        protected override void Draw(GameTime gameTime)
        {
            if (Cmn.jC.TimeRuler != null)
            {
                Cmn.jC.TimeRuler.BeginMark(1, "Draw", Color.Yellow);
            }

            ScreenManager.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
            if (Cmn.jC.TimeRuler != null)
            {
                Cmn.jC.TimeRuler.EndMark(1, "Draw");
            }
        }

        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            // Zero sizes are ignored, so the back buffer settings never ask for an empty size.
            if (Window.ClientBounds.Width > 0 && Window.ClientBounds.Height > 0)
            {
                _graphics.PreferredBackBufferWidth = Window.ClientBounds.Width;
                _graphics.PreferredBackBufferHeight = Window.ClientBounds.Height;
            }
        }
    }
}
