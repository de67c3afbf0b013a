/*
 * A small stand-in for Farseer Physics 2's DemoBaseXNA sample framework: a filled rectangle with a
 * one-pixel border, made as a texture by Load and drawn centred on a position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DemoBaseXNA.DrawingSystem
{
    public class RectangleBrush
    {
        private readonly int _width;
        private readonly int _height;
        private readonly Color _color;
        private readonly Color _borderColor;
        private Texture2D _texture;
        private Vector2 _origin;

        public RectangleBrush(int width, int height, Color color, Color borderColor)
        {
            _width = width;
            _height = height;
            _color = color;
            _borderColor = borderColor;
        }

        public void Load(GraphicsDevice graphicsDevice)
        {
            _texture = new Texture2D(graphicsDevice, _width, _height);
            Color[] data = new Color[_width * _height];
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    bool border = x == 0 || y == 0 || x == _width - 1 || y == _height - 1;
                    data[y * _width + x] = border ? _borderColor : _color;
                }
            }
            _texture.SetData(data);
            _origin = new Vector2(_width / 2f, _height / 2f);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, float rotation, float scale)
        {
            spriteBatch.Draw(_texture, position, null, Color.White, rotation, _origin, scale, SpriteEffects.None, 0f);
        }
    }
}
