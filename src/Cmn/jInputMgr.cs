using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Cmn{
	/// <summary>
	/// 入力 : the four pads, read once a frame before the game's components update.
	/// </summary>
	public class jInputMgr : GameComponent{
		public GamePadState[] GPS = new GamePadState[4];
		private GamePadState[] OldGPS = new GamePadState[4];
		private double[] VibSec = new double[4];

		public jInputMgr(Game aGame):base(aGame){
			UpdateOrder = int.MinValue;
		}

		public override void Update(GameTime aGT){
			for (int I = 0; I < 4; I++){
				OldGPS[I] = GPS[I];
				GPS[I] = GamePad.GetState((PlayerIndex)I);
				if (VibSec[I] > 0){
					VibSec[I] -= aGT.ElapsedGameTime.TotalSeconds;
					if (VibSec[I] <= 0){
						GamePad.SetVibration((PlayerIndex)I, 0, 0);
					}
				}
			}
		}

		/// <summary>
		/// どのパッドでも、押された瞬間
		/// </summary>
		public bool IsButtonPress(Buttons aB){
			for (int I = 0; I < 4; I++){
				if (IsButtonPress((PlayerIndex)I, aB)){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 押された瞬間だけ true
		/// </summary>
		public bool IsButtonPress(PlayerIndex aPI, Buttons aB){
			return GPS[(int)aPI].IsButtonDown(aB) && !OldGPS[(int)aPI].IsButtonDown(aB);
		}

		/// <summary>
		/// 振動させて、aSec 秒後に止める
		/// </summary>
		public void ShotVibration(PlayerIndex aPI, float aL, float aR, double aSec){
			GamePad.SetVibration(aPI, aL, aR);
			VibSec[(int)aPI] = aSec;
		}
	}
}
