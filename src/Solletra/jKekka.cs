/*
 * Shows the round result. The constructor registers the component, picks a wait length and a sound
 * depending on whether a champion exists. Update counts down and then calls jObjMgr.Term and
 * disables itself. Draw rebuilds localised winner or loser text every frame and draws the
 * champion's model when there is one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using System.Text;
using System.Globalization;

using Cmn;

namespace Solletra{
	/// <summary>
	/// 結果
	/// </summary>
	public class jKekka : DrawableGameComponent{
		/// <summary>
		/// Frames to wait before tearing down the round's objects.
		/// </summary>
		private int WaitCnt = 300;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public jKekka(Game aGame):base(aGame){
			//ゲーム自身を追加
			aGame.Components.Add(this);

			//先順序
			UpdateOrder = 60;
			//後描画
			DrawOrder = 60;
			// A champion stretches the wait from 300 to 750 frames.
			if (GameGlobals.Champ != null){
				WaitCnt = 750;
				jC.SoundMgr.Play("champ");
			}
			else{
				jC.SoundMgr.Play("win");
			}
		}

		/// <summary>
		/// 更新する
		/// </summary>
		public override void Update(GameTime aGT){
			// The champion's avatar animates only when its player has TermF set and an avatar
			// exists.
			if (GameGlobals.Champ != null && GameGlobals.Champ.TermF && GameGlobals.Champ.PI.Ava != null){
				GameGlobals.Champ.PI.Ava.Update();
			}
			
			if (WaitCnt <= 0){
				jObjMgr.Term();
				// Disabling stops Update, so Term runs only once.
				Enabled = false;
				return;
			}
			WaitCnt--;
		}
		
		/// <summary>
		/// 描画
		/// </summary>
		public override void Draw(GameTime aGT){
			//文字列生成するやで
			StringBuilder SB = new StringBuilder(100);
			StringBuilder SB2 = new StringBuilder(100);
			bool JPF = false;
			// Only the exact culture name "ja-JP" selects Japanese text; all others get English.
			if (CultureInfo.CurrentCulture.Name == "ja-JP"){
				JPF = true;
			}

			if (GameGlobals.Champ != null){
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaBlendOperation =BlendFunction.Add ;
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaTestEnable = true;
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
				GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.ReferenceAlpha = 0;
				GameGlobals.Champ.DrawModel();
				if (JPF){
					SB.Append("チャンピオン!!"+"\n");
				}
				else{
					SB.Append("Champion!!"+"\n");
				}
			}

			bool WinF = false;
			if (GameGlobals.networkSession != null){
				foreach (NetworkGamer Gamer in GameGlobals.networkSession.AllGamers) {
					// A direct cast, so a Tag of another type throws, while a null Tag is skipped.
					jPlayerInit PI = (jPlayerInit)Gamer.Tag;
					if (PI != null){
						if (PI.Player != null){
							if (PI.NowWinF){
								// With a champion, the winner's gamertag goes into the gold text
								// after "Champion!!", leaving SB2 free of it.
								if (GameGlobals.Champ != null){
									SB.Append(Gamer.Gamertag);
								}
								else{
									if (JPF){
										SB2.Append("勝者 "+Gamer.Gamertag);
									}
									else{
										SB2.Append("Winner "+Gamer.Gamertag);
									}
								}
								WinF = true;
							}
						}
					}
				}
			}
			// The loser message appears only when no gamer has NowWinF set.
			if (WinF == false){
				if (JPF){
					SB2.Append("あなたは勝てませんでした ");
					SB2.Append("\nライバルを画面外へ押し出そう ");
				}
				else{
					SB2.Append("You Were Not Able To Win ");
					SB2.Append("\nPush The Rival Out Outside The Screen ");
				}
			}

			jC.FontDMgr.Add(new jFontBuf(jC.FontDMgr.UmeFont,
				SB2.ToString(),
				new Vector2(100,100),Color.White,1f));

			// Gold text at 1.5× scale appears only for a champion.
			if (GameGlobals.Champ != null){
				jC.FontDMgr.Add(new jFontBuf(jC.FontDMgr.UmeFont,
					SB.ToString(),
					new Vector2(100,400),Color.Gold,1.5f));
			}
		}
	}
}
