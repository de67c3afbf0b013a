/*
 * Any code may call Add during a frame. Draw then writes every queued text in one SpriteBatch pass
 * and clears the list, so a text stays on screen only while it is added each frame. DrawOrder 100
 * puts this pass after components with a lower DrawOrder.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Cmn{
	/// <summary>
	/// 文字描画 : draws the texts queued this frame over the game, then empties the queue.
	/// </summary>
	public class jFontDMgr : DrawableGameComponent{
		public SpriteFont UmeFont;
		private List<jFontBuf> Bufs = new List<jFontBuf>();
		private SpriteBatch SB;

		public jFontDMgr(Game aGame):base(aGame){
			DrawOrder = 100;
		}

		protected override void LoadContent(){
			SB = new SpriteBatch(GraphicsDevice);
			UmeFont = new ContentManager(Game.Services).Load<SpriteFont>("Content/Font/UmeFont");
		}

		public void Add(jFontBuf aFB){
			Bufs.Add(aFB);
		}

		public override void Draw(GameTime aGT){
			SB.Begin();
			foreach (jFontBuf FB in Bufs){
				SB.DrawString(FB.Font, FB.Str, FB.Pos, FB.Col, 0, Vector2.Zero, FB.Scale, SpriteEffects.None, 0);
			}
			SB.End();
			Bufs.Clear();
		}
	}
}
