/*
 * A small stand-in for Farseer Physics 2's DemoBaseXNA sample framework: the component that keeps
 * a stack of screens. A screen added before the manager has loaded is initialized and loaded when
 * it loads; one added later is at once. Each Update gives the top screen the input and updates
 * every screen; each Draw draws them, bottom first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DemoBaseXNA.ScreenSystem
{
    public class ScreenManager : DrawableGameComponent
    {
        private readonly List<GameScreen> _screens = new List<GameScreen>();
        private readonly InputState _input = new InputState();
        private bool _loaded;

        public ScreenManager(Game game)
            : base(game)
        {
            // Empty RootDirectory: asset names are relative to the program's folder.
            ContentManager = new ContentManager(game.Services);
            MainMenuScreen = new MainMenuScreen();
        }

        public ContentManager ContentManager { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }
        public MainMenuScreen MainMenuScreen { get; private set; }

        public Vector2 ScreenCenter
        {
            get { return new Vector2(GraphicsDevice.Viewport.Width / 2f, GraphicsDevice.Viewport.Height / 2f); }
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            _loaded = true;
            foreach (GameScreen screen in _screens.ToArray())
            {
                screen.Initialize();
                screen.LoadContent();
            }
        }

        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            _screens.Add(screen);
            if (_loaded)
            {
                screen.Initialize();
                screen.LoadContent();
            }
        }

        public void RemoveScreen(GameScreen screen)
        {
            _screens.Remove(screen);
        }

        /// <summary>
        /// Removes every screen and shows the main menu alone.
        /// </summary>
        public void GoToMainMenu()
        {
            _screens.Clear();
            AddScreen(MainMenuScreen);
        }

        public override void Update(GameTime gameTime)
        {
            _input.Update();
            if (_screens.Count > 0)
            {
                _screens[_screens.Count - 1].HandleInput(_input);
            }
            // HandleInput may have changed the stack, so it is read again.
            GameScreen[] screens = _screens.ToArray();
            for (int i = 0; i < screens.Length; i++)
            {
                bool covered = i < screens.Length - 1;
                screens[i].Update(gameTime, covered, covered);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in _screens.ToArray())
            {
                screen.Draw(gameTime);
            }
        }
    }
}
