/*
 * Call StartFrame once per frame before any marks: it clears every bar and restarts the stopwatch,
 * so BeginMark and EndMark store milliseconds since that call. Draw turns each bar's marks into
 * rectangles from those times.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Cmn{
	/// <summary>
	/// 処理時間計測 : times named spans of a frame and draws each bar's spans as strips of their
	/// colours, one frame (17 ms) to the screen's width.
	/// </summary>
	public class jTimeRuler : DrawableGameComponent{
		private class jMark{
			public string Name;
			public Color Col;
			public double Begin;
			/// <summary>
			/// A negative End means the span is still open, and Draw stretches it to the current
			/// time.
			/// </summary>
			public double End = -1;
		}

		private Stopwatch SW = new Stopwatch();
		private Dictionary<int, List<jMark>> Bars = new Dictionary<int, List<jMark>>();
		private SpriteBatch SB;
		private Texture2D WhiteTex;

		public jTimeRuler(Game aGame):base(aGame){
			DrawOrder = 1000;
		}

		protected override void LoadContent(){
			SB = new SpriteBatch(GraphicsDevice);
			WhiteTex = new Texture2D(GraphicsDevice, 1, 1);
			Color[] C = { Color.White };
			WhiteTex.SetData(C);
		}

		public void StartFrame(){
			Bars.Clear();
			SW.Restart();
		}

		public void BeginMark(int aBar, string aName, Color aCol){
			if (!Bars.ContainsKey(aBar)){
				Bars[aBar] = new List<jMark>();
			}
			Bars[aBar].Add(new jMark{ Name = aName, Col = aCol, Begin = SW.Elapsed.TotalMilliseconds });
		}

		public void EndMark(int aBar, string aName){
			List<jMark> Marks;
			if (Bars.TryGetValue(aBar, out Marks)){
				foreach (jMark M in Marks){
					// This closes every open mark of that name on the bar, not only the latest
					// one.
					if (M.Name == aName && M.End < 0){
						M.End = SW.Elapsed.TotalMilliseconds;
					}
				}
			}
		}

		public override void Draw(GameTime aGT){
			float PxPerMs = GraphicsDevice.Viewport.Width / 17f;
			SB.Begin();
			foreach (KeyValuePair<int, List<jMark>> Bar in Bars){
				foreach (jMark M in Bar.Value){
					double End = M.End < 0 ? SW.Elapsed.TotalMilliseconds : M.End;
					// Bar k is drawn at y 8 + 10k and is 8 pixels tall; the +1 keeps a zero-length
					// span visible. With a 1280-pixel viewport, a span from 2 to 5 ms starts at x
					// 150 and is 226 pixels wide.
					SB.Draw(WhiteTex, new Rectangle((int)(M.Begin * PxPerMs), 8 + Bar.Key * 10, (int)((End - M.Begin) * PxPerMs) + 1, 8), M.Col);
				}
			}
			SB.End();
		}
	}
}
