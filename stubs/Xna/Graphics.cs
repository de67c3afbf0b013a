/*
 * Stand-in for XNA Framework 3.1's graphics. The device keeps the states the code sets and draws
 * nothing; its one output is text: what SpriteBatch.DrawString is given in a frame is written to
 * the terminal after the frame, when it differs from the last frame's.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Color holds its channels as four public byte fields; XNA's Color exposes R, G, B and A as
    /// properties over one packed value.
    /// </summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(float r, float g, float b, float a)
            : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
        {
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Gold { get { return new Color(255, 215, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
    }

    public enum SurfaceFormat { Color }
    public enum MultiSampleType { None }
    public enum RenderTargetUsage { DiscardContents, PreserveContents }
    public enum BufferUsage { None }
    public enum PrimitiveType { TriangleStrip }
    public enum SpriteBlendMode { AlphaBlend, Additive }
    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add }
    public enum CompareFunction { Greater }
    public enum TextureAddressMode { Wrap }
    public enum SpriteEffects { None }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Viewport(int width, int height)
        {
            X = 0;
            Y = 0;
            Width = width;
            Height = height;
        }

        public float AspectRatio
        {
            get { return (float)Width / Height; }
        }

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            System.Numerics.Matrix4x4 m = world.ToNumerics() * view.ToNumerics() * projection.ToNumerics();
            System.Numerics.Vector4 v = System.Numerics.Vector4.Transform(source.ToNumerics(), m);
            v /= v.W;
            return new Vector3((v.X + 1) * 0.5f * Width + X, (-v.Y + 1) * 0.5f * Height + Y, v.Z);
        }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] states = { new SamplerState(), new SamplerState(), new SamplerState(), new SamplerState() };

        public SamplerState this[int index]
        {
            get { return states[index]; }
        }
    }

    public class PresentationParameters
    {
        public RenderTargetUsage RenderTargetUsage { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vertexBuffer;
        }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream() };

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }

    public class GraphicsDevice
    {
        public GraphicsDevice()
        {
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
            PresentationParameters = new PresentationParameters();
            Vertices = new VertexStreamCollection();
        }

        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public RenderTarget2D RenderTarget { get; private set; }

        public void Clear(Color color)
        {
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            RenderTarget = renderTarget;
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }
    }

    public class Texture2D
    {
        internal Texture2D()
        {
        }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
        }

        /// <summary>
        /// Discards the data, so a texture never holds pixels; XNA copies them into the texture.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
        }
    }

    public class RenderTarget2D
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
        {
            texture = new Texture2D(graphicsDevice, width, height);
        }

        public Texture2D GetTexture()
        {
            // Hands back the same blank texture every time; XNA's GetTexture gives the pixels
            // rendered into the target.
            return texture;
        }
    }

    public struct VertexElement
    {
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[2];
        public const int SizeInBytes = 20;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public class VertexBuffer
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
        }

        public void SetData<T>(T[] data) where T : struct
        {
        }
    }

    public class EffectPool
    {
    }

    public class EffectPass
    {
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectTechnique
    {
        private readonly List<EffectPass> passes = new List<EffectPass> { new EffectPass() };

        public IEnumerable<EffectPass> Passes
        {
            get { return passes; }
        }
    }

    public class BasicEffect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
        {
            CurrentTechnique = new EffectTechnique();
        }

        public bool TextureEnabled { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Texture2D Texture { get; set; }
        public EffectTechnique CurrentTechnique { get; private set; }

        public void CommitChanges()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class SpriteFont
    {
        internal SpriteFont()
        {
        }
    }

    public class Model
    {
        internal Model()
        {
        }
    }

    public class SpriteBatch
    {
        private static readonly StringBuilder frame = new StringBuilder();
        private static string shown;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
        }

        /// <summary>
        /// The text drawn in the last frame that ended, one DrawString a line.
        /// </summary>
        public static string FrameText { get; private set; }

        /// <summary>
        /// Begin and End are not paired or checked here; XNA throws InvalidOperationException when
        /// drawing outside Begin and End or when Begin is called twice.
        /// </summary>
        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            // Font, position and color are dropped, so strings drawn at the same spot or off
            // screen still each add a line, unlike XNA, which renders glyphs where asked.
            frame.Append(text).Append('\n');
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(spriteFont, text, position, color);
        }

        public void End()
        {
        }

        internal static void EndFrame()
        {
            FrameText = frame.ToString();
            frame.Clear();
            // The screen is cleared with ANSI escapes and rewritten only when the text changed and
            // standard output is a terminal; when output is redirected nothing is written and
            // shown stays unset.
            if (FrameText != shown && !Console.IsOutputRedirected)
            {
                shown = FrameText;
                Console.Write("\u001b[H\u001b[2J" + FrameText.Replace("\n", "\r\n"));
            }
        }
    }
}
