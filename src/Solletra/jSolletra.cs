/*
 * Sets up the screen that the main menu opens. Initialize publishes itself and the screen manager
 * through GameGlobals, then creates a physics simulator with no gravity and a jSeqMgr. LoadContent
 * builds the render targets, the destination rectangles, one-pixel textures and a textured quad
 * with its effect. Update, Draw and HandleInput only pass through to GameScreen.
 */
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using DemoBaseXNA.ScreenSystem;

namespace Solletra
{
    public class jSolletra : GameScreen
    {
        public Texture2D FBTex, FBDrawTex;
        public Rectangle DestRect, DestRectBai, DestRectDiv;
        public RenderTarget2D RenderTgt;
        public RenderTarget2D RenderTgtDiv;
        public Texture2D BlackTexture, WhiteTexture;
        public VertexDeclaration vertexDeclaration;
        public VertexBuffer vertexBuffer;
        public BasicEffect basicEffect;
        public Texture2D texture;
        public override void Initialize()
        {
            // GameInstance is set first because PlayerShape builds its bodies and geoms in
            // GameGlobals.GameInstance.PhysicsSimulator, which exists only after the next line
            // runs.
            GameGlobals.GameInstance = this;
            GameGlobals.Screens = ScreenManager;
            // The gravity vector is zero, so bodies move only from forces and collisions, such as
            // the force PlayerShape applies when it is created.
            PhysicsSimulator = new FarseerGames.FarseerPhysics.PhysicsSimulator(new Vector2(0, 0));
            PhysicsSimulatorView = new DemoBaseXNA.PhysicsSimulatorView(PhysicsSimulator);
            // This relies on GameGlobals.Game, which the FarseerPhysicsGame constructor assigns
            // before this screen is built.
            new jSeqMgr(GameGlobals.Game);
            base.Initialize();
        }

        public override void LoadContent()
        {
            // PreserveContents keeps a render target's contents when the device switches targets,
            // instead of leaving them undefined. The back buffer takes it at the next device reset;
            // the two targets below are made with it.
            GameGlobals.Screens.GraphicsDevice.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
            // Both targets match the viewport size and the back buffer's format and multisampling,
            // so they can be drawn back over it one to one.
            RenderTgt = new RenderTarget2D(GameGlobals.Screens.GraphicsDevice, GameGlobals.Screens.GraphicsDevice.Viewport.Width, GameGlobals.Screens.GraphicsDevice.Viewport.Height, 0, GameGlobals.Screens.GraphicsDevice.PresentationParameters.BackBufferFormat, GameGlobals.Screens.GraphicsDevice.PresentationParameters.MultiSampleType, GameGlobals.Screens.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);
            RenderTgtDiv = new RenderTarget2D(GameGlobals.Screens.GraphicsDevice, GameGlobals.Screens.GraphicsDevice.Viewport.Width, GameGlobals.Screens.GraphicsDevice.Viewport.Height, 0, GameGlobals.Screens.GraphicsDevice.PresentationParameters.BackBufferFormat, GameGlobals.Screens.GraphicsDevice.PresentationParameters.MultiSampleType, GameGlobals.Screens.GraphicsDevice.PresentationParameters.MultiSampleQuality, RenderTargetUsage.PreserveContents);

            DestRect = new Rectangle(0, 0, GameGlobals.Screens.GraphicsDevice.Viewport.Width, GameGlobals.Screens.GraphicsDevice.Viewport.Height);
            // This rectangle is 1.5 times the viewport and centred on it. For 1280x720 the offsets
            // are (1280 - 1920) / 2 = -320 and (720 - 1080) / 2 = -180, which gives (-320, -180,
            // 1920, 1080).
            DestRectBai = new Rectangle((int)((-GameGlobals.Screens.GraphicsDevice.Viewport.Width * 1.5f + GameGlobals.Screens.GraphicsDevice.Viewport.Width) / 2), (int)((-GameGlobals.Screens.GraphicsDevice.Viewport.Height * 1.5f + GameGlobals.Screens.GraphicsDevice.Viewport.Height) / 2), (int)(GameGlobals.Screens.GraphicsDevice.Viewport.Width * 1.5f), (int)(GameGlobals.Screens.GraphicsDevice.Viewport.Height * 1.5f));
            // It reaches one pixel past every edge, so 1280x720 becomes (-1, -1, 1282, 722).
            DestRectDiv = new Rectangle(-1, -1, GameGlobals.Screens.GraphicsDevice.Viewport.Width + 2, GameGlobals.Screens.GraphicsDevice.Viewport.Height + 2);
            // One-pixel solid textures can be stretched over any rectangle.
            BlackTexture = new Texture2D(GameGlobals.Screens.GraphicsDevice, 1, 1);
            Color[] b1 = { Color.Black }; BlackTexture.SetData(b1);
            WhiteTexture = new Texture2D(GameGlobals.Screens.GraphicsDevice, 1, 1);
            Color[] b2 = { Color.White }; WhiteTexture.SetData(b2);
            vertexDeclaration = new VertexDeclaration(GameGlobals.Screens.GraphicsDevice, VertexPositionTexture.VertexElements);

            basicEffect = new BasicEffect(GameGlobals.Screens.GraphicsDevice, null);
            basicEffect.TextureEnabled = true;
            vertexBuffer = new VertexBuffer(GameGlobals.Screens.GraphicsDevice, VertexPositionTexture.SizeInBytes * 4, BufferUsage.None);
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];
            // Kagi scales the 2048 half-width, so each corner sits at plus or minus 1638.4 on x
            // and y.
            float Kagi = 0.8f;
            // The corners come in the order (-x,+y), (-x,-y), (+x,+y), (+x,-y). Texture v is 1 at
            // positive y and 0 at negative y, so the image's top row lands at negative y.
            vertices[0] = new VertexPositionTexture(new Vector3(-2048 * Kagi, 2048 * Kagi, 0), new Vector2(0, 1));
            vertices[1] = new VertexPositionTexture(new Vector3(-2048 * Kagi, -2048 * Kagi, 0), new Vector2(0, 0));
            vertices[2] = new VertexPositionTexture(new Vector3(2048 * Kagi, 2048 * Kagi, 0), new Vector2(1, 1));
            vertices[3] = new VertexPositionTexture(new Vector3(2048 * Kagi, -2048 * Kagi, 0), new Vector2(1, 0));
            vertexBuffer.SetData(vertices);
            texture = GameGlobals.Screens.ContentManager.Load<Texture2D>("Content/Tex/BG");
            base.LoadContent();
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }

        private void HandleGamePadInput(InputState input)
        {
        }

        private void HandleKeyboardInput(InputState input)
        {
        }

        /// <summary>
        /// This is the label of the main menu entry that FarseerPhysicsGame adds for this screen.
        /// </summary>
        public static string GetTitle()
        {
            return "Solletra";
        }

        public static string GetDetails()
        {
            // Returns the title followed by one blank line.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Solletra");
            builder.AppendLine(string.Empty);
            return builder.ToString();
        }
    }
}
