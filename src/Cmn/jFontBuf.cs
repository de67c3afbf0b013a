using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Cmn{
	/// <summary>
	/// 文字列一つ : a text waiting for jFontDMgr to draw it.
	/// </summary>
	public class jFontBuf{
		public SpriteFont Font;
		public string Str;
		public Vector2 Pos;
		public Color Col;
		public float Scale;

		public jFontBuf(SpriteFont aFont, string aStr, Vector2 aPos, Color aCol, float aScale){
			Font = aFont;
			Str = aStr;
			Pos = aPos;
			Col = aCol;
			Scale = aScale;
		}
	}
}
