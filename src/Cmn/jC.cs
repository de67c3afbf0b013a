using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Cmn{
	/// <summary>
	/// 共通 : the managers every part of the game reaches, the frame's time and one random source.
	/// </summary>
	public static class jC{
		public static GameTime GTime;
		public static Random Rand = new Random();
		public static jInputMgr InputMgr;
		public static jSoundMgr SoundMgr;
		public static jFontDMgr FontDMgr;
		/// <summary>
		/// Null unless Init is asked for it.
		/// </summary>
		public static jTimeRuler TimeRuler;

		/// <summary>
		/// Makes the managers and adds those that need a frame to the game's components.
		/// </summary>
		public static void Init(Game aGame, bool aTimeRulerF, GraphicsDeviceManager aGDM){
			InputMgr = new jInputMgr(aGame);
			SoundMgr = new jSoundMgr(aGame);
			FontDMgr = new jFontDMgr(aGame);
			aGame.Components.Add(InputMgr);
			aGame.Components.Add(FontDMgr);
			TimeRuler = null;
			if (aTimeRulerF){
				TimeRuler = new jTimeRuler(aGame);
				aGame.Components.Add(TimeRuler);
			}
		}

		/// <summary>
		/// 0 以上 1 未満
		/// </summary>
		public static float NextF(Random aR){
			return (float)aR.NextDouble();
		}

		public static float Range(Random aR, float aMin, float aMax){
			return aMin + NextF(aR) * (aMax - aMin);
		}

		/// <summary>
		/// 色相 0..360、明度、彩度 から色
		/// </summary>
		public static Color getRGBColorFromHLS(float aH, float aL, float aS){
			if (aS == 0){
				return new Color(aL, aL, aL, 1f);
			}
			float Q = aL < 0.5f ? aL * (1 + aS) : aL + aS - aL * aS;
			float P = 2 * aL - Q;
			float H = aH / 360f;
			return new Color(HueToRGB(P, Q, H + 1 / 3f), HueToRGB(P, Q, H), HueToRGB(P, Q, H - 1 / 3f), 1f);
		}

		private static float HueToRGB(float aP, float aQ, float aT){
			if (aT < 0){ aT += 1; }
			if (aT > 1){ aT -= 1; }
			if (aT < 1 / 6f){ return aP + (aQ - aP) * 6 * aT; }
			if (aT < 1 / 2f){ return aQ; }
			if (aT < 2 / 3f){ return aP + (aQ - aP) * (2 / 3f - aT) * 6; }
			return aP;
		}
	}
}
