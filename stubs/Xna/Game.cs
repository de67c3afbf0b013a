/*
 * Stand-in for XNA Framework 3.1's Game, its components and GraphicsDeviceManager. There is no
 * window: Run ticks the game at TargetElapsedTime in real time until Exit, and the terminal is
 * the screen (see SpriteBatch) and pad one (see GamePad).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// GameTime carries only total and elapsed game time; XNA's also reports real time and
    /// IsRunningSlowly, which code written for it cannot read here.
    /// </summary>
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        public bool Visible { get; set; }
        public int DrawOrder { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    public class GameComponentCollection : Collection<IGameComponent>
    {
        internal event Action<IGameComponent> ComponentAdded;

        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            if (ComponentAdded != null)
            {
                ComponentAdded(item);
            }
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        public object GetService(Type serviceType)
        {
            // Always returns null, since nothing can be added; XNA's container returns a service
            // registered with AddService.
            return null;
        }
    }

    public class GameWindow
    {
        internal GraphicsDeviceManager Graphics;

        public string Title { get; set; }
        public bool AllowUserResizing { get; set; }

        public Rectangle ClientBounds
        {
            get { return new Rectangle(0, 0, Graphics.PreferredBackBufferWidth, Graphics.PreferredBackBufferHeight); }
        }

#pragma warning disable 67 // There is no real window here to be resized.
        public event EventHandler ClientSizeChanged;
#pragma warning restore 67
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.Window.Graphics = this;
            game.GraphicsManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public bool SynchronizeWithVerticalRetrace { get; set; }
        public bool IsFullScreen { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public void ApplyChanges()
        {
            if (GraphicsDevice == null)
            {
                GraphicsDevice = new GraphicsDevice();
            }
            GraphicsDevice.Viewport = new Viewport(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager GraphicsManager;
        private readonly List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        private bool started;
        private bool initialized;
        private bool exitRequested;
        private TimeSpan totalGameTime;

        public Game()
        {
            Window = new GameWindow();
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Components.ComponentAdded += OnComponentAdded;
            TargetElapsedTime = TimeSpan.FromTicks(166667);
            IsFixedTimeStep = true;
        }

        public GameWindow Window { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public TimeSpan TargetElapsedTime { get; set; }
        /// <summary>
        /// Never read: Run steps at TargetElapsedTime either way, whereas XNA with this false runs
        /// a variable step as fast as it can.
        /// </summary>
        public bool IsFixedTimeStep { get; set; }

        public bool IsActive
        {
            // Always true, where XNA reports whether the window has focus.
            get { return true; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return GraphicsManager == null ? null : GraphicsManager.GraphicsDevice; }
        }

        private void OnComponentAdded(IGameComponent component)
        {
            if (initialized)
            {
                component.Initialize();
            }
            else
            {
                notYetInitialized.Add(component);
            }
        }

        protected virtual void Initialize()
        {
            while (notYetInitialized.Count > 0)
            {
                IGameComponent component = notYetInitialized[0];
                notYetInitialized.RemoveAt(0);
                component.Initialize();
            }
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.OfType<GameComponent>().OrderBy(c => c.UpdateOrder).ToList())
            {
                if (component.Enabled && Components.Contains(component))
                {
                    component.Update(gameTime);
                }
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToList())
            {
                if (component.Visible && Components.Contains(component))
                {
                    component.Draw(gameTime);
                }
            }
        }

        private void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            if (GraphicsManager != null)
            {
                GraphicsManager.ApplyChanges();
            }
            Initialize();
            initialized = true;
        }

        /// <summary>
        /// Runs one fixed step: Update, then Draw, then the terminal shows the frame's text.
        /// </summary>
        public void Tick()
        {
            // Each call makes exactly one Update and one Draw; XNA's fixed-step Tick runs extra
            // Updates to catch up when late, but here Run instead drops the backlog once it
            // exceeds half a second.
            Start();
            totalGameTime += TargetElapsedTime;
            GameTime gameTime = new GameTime(totalGameTime, TargetElapsedTime);
            Update(gameTime);
            Draw(gameTime);
            SpriteBatch.EndFrame();
        }

        public void Run()
        {
            Start();
            TerminalPad.Start();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = TimeSpan.Zero;
            while (!exitRequested)
            {
                TerminalPad.Poll();
                Tick();
                next += TargetElapsedTime;
                TimeSpan wait = next - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                else if (wait < TimeSpan.FromSeconds(-0.5))
                {
                    next = clock.Elapsed;
                }
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        public void Dispose()
        {
            exitRequested = true;
        }
    }
}
