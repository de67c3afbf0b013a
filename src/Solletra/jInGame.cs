/*
 * Runs one round of the match as an XNA component. The constructor derives camera scale from the
 * screen centre, spawns one jPlayer per session gamer (plus CPU players when only one human is
 * present) and plays a start sound. Each Update first waits out InitWaitCnt. After that it
 * periodically sends local players' state, eases the camera in and updates jObjMgr. On the host it
 * ends the round once at most one player remains, sending scores and an End message. Draw layers
 * background, sprites and models over a fading copy of the previous frame through render targets,
 * with most shared state kept in GameGlobals.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Cmn;

namespace Solletra{
	/// <summary>
	/// ゲーム本編。
	/// </summary>
	public class jInGame : DrawableGameComponent{
		class jItem :IComparable{
			public NetworkGamer Gamer;
			public jItem(NetworkGamer aGamer){
				Gamer = aGamer;
			}
			//小さいか！
			public int CompareTo(object obj){
				// Ids are bytes, so the difference always fits in an int and its sign gives the
				// order; the cast throws if obj is not a jItem.
				return Gamer.Id - ((jItem)obj).Gamer.Id;
			}
		}

		/// <summary>
		/// 終わったか
		/// </summary>
		public bool EndF;
		/// <summary>
		/// 初期待ち
		/// </summary>
		public int InitWaitCnt = 120;
		/// <summary>
		/// とりあえず 最初のフレーム
		/// </summary>
		private bool FirstF = true;
		/// <summary>
		/// 送り回数
		/// </summary>
		private int SendCnt;
		/// <summary>
		/// GO!👍
		/// </summary>
		private bool RedyGOF;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public jInGame(Game aGame):base(aGame){
			//ゲーム自身を追加
			aGame.Components.Add(this);
			//先順序
			UpdateOrder = 50;
			//後描画
			DrawOrder = 50;

			//画面中心
			GameGlobals.RangeX = GameGlobals.Screens.ScreenCenter.X;
			// RangeX and RangeY hold the screen centre in pixels, i.e. half the width and height;
			// CamSet divides by RangeX to turn camera distance into a units-per-pixel scale.
			GameGlobals.RangeY = GameGlobals.Screens.ScreenCenter.Y;
			//画面内に収まるカメラ位置
			GameGlobals.CameraDefLen = GameGlobals.RangeX*(float)Math.Cos(MathHelper.ToRadians(45));
			GameGlobals.CameraLen = GameGlobals.CameraInitLen;

			//射影行列
			GameGlobals.ProjectionMtx = Matrix.CreatePerspectiveFieldOfView(
				// 画角
				MathHelper.ToRadians(45),
				// Aspect比：画面サイズに合わせる
				GameGlobals.Screens.GraphicsDevice.Viewport.AspectRatio,
				// 近いクリッピング平面
				0.5f,
				// 遠いクリッピング平面
				10000);

			//カメラの位置
			GameGlobals.CamPos = new Vector3(0, 0, GameGlobals.CameraLen);
			CreatePlayer();
			// The shake counter is cleared before the first CamSet so the opening view is steady.
			GameGlobals.YureCnt = 0;
			CamSet();

			jC.SoundMgr.Play("kouti");
		}

		/// <summary>
		/// カメラのセット
		/// </summary>
		public void CamSet(){
			//カメラの向きを指定する

			//ピクセルから単位の変換
			float Alfa = (float)Math.Cos(MathHelper.ToRadians(45))*GameGlobals.CameraLen;
			// Example: CameraLen 400 and RangeX 640 give Alfa ≈ 282.8, AScale ≈ 0.442 and Scale ≈
			// 2.26, so as Update shrinks CameraLen, AScale shrinks and Scale grows.
			GameGlobals.AScale = Alfa/GameGlobals.RangeX;		//0.25単位=100ピクセル
			GameGlobals.Scale = 1/GameGlobals.AScale;

			// Z is rewritten on every call from CameraLen, so the eye sits on negative Z while the
			// look-at point below has Z = 0.
			GameGlobals.CamPos.Z = -GameGlobals.CameraLen;

			//ラグ付きのはず
			Vector3 cameraPosition = GameGlobals.CamPos;
			// Each call with YureCnt above zero uses up one shake frame and picks X and Y offsets
			// within ±10.1.
			if (GameGlobals.YureCnt >= 1){
				GameGlobals.YureCnt--;
				GameGlobals.CamPos.X = jC.Range(jC.Rand,-10.1f,10.1f);
				GameGlobals.CamPos.Y = jC.Range(jC.Rand,-10.1f,10.1f);
			}

			Vector3 LookAt = GameGlobals.CamPos;
			LookAt.Z = 0;
			//カメラの回転
			Vector3 cameraUpDirection = -Vector3.UnitY;

			//ビュー行列
			GameGlobals.ViewMtx = Matrix.CreateLookAt(
				cameraPosition,LookAt,cameraUpDirection);
		}
		
		/// <summary>
		/// ランダムで近くにないX,Y座標を返す
		/// </summary>
		public Vector2 RandPos(LinkedList<Vector2> aPosAry){
			// The loop keeps drawing until a candidate lies at least 20 units from every stored
			// point; an empty list accepts the first draw. Each retry takes two more values from
			// SyncRand, so the number of retries changes the sequence seen later.
			bool First=true;
			Vector2 V2 = Vector2.Zero;

			while (First){	//Create First
				First = false;

				V2 = new Vector2(
					jC.NextF(GameGlobals.SyncRand)*2500-1250,
					jC.NextF(GameGlobals.SyncRand)*1200-600);

				Vector2 V2a;
				foreach (Vector2 V2P in aPosAry){
					V2a = V2P - V2;
					if (V2a.Length() < 20){		//近いのハケーン
						First = true;
						break;
					}
				}
			}

			// The accepted point is stored so later calls for the same spawn list keep clear of
			// it.
			aPosAry.AddLast(V2);
			return V2;
		}

		/// <summary>
		/// 敵を作る
		/// </summary>
		public void CreatePlayer(){
			GameGlobals.PlayerList.Clear();

			int ColorNo = 0;
			// Keying by Gamer.Id spawns players and assigns colours in Id order whatever order
			// AllGamers returns; Add throws on a duplicate Id.
			SortedList<byte,NetworkGamer> SL = new SortedList<byte,NetworkGamer>();
			foreach (NetworkGamer Gamer in GameGlobals.networkSession.AllGamers){
				SL.Add(Gamer.Id,Gamer);
			}

			LinkedList<Vector2> V2Ary = new LinkedList<Vector2>();
			foreach (KeyValuePair<byte,NetworkGamer> PR in SL) {
				NetworkGamer Gamer = PR.Value;
				// Gamer.Tag has to hold a jPlayerInit, because the new player is stored on it.
				jPlayerInit PI = Gamer.Tag as jPlayerInit;
				// Hue steps 1/6 of the wheel per player and shifts by 1/12 after each six. ColorNo
				// 3 gives 180°, 6 gives 30°, and 7 gives 90°.
				float Hue = (ColorNo/6f)%1+ColorNo/6*(1/12f);
				Hue = Hue*360;
				PI.Player = new jPlayer(
					RandPos(V2Ary),
					Gamer,
					jC.getRGBColorFromHLS(Hue,0.9f,0.5f),
					ColorNo+1,PI,0);
				ColorNo++;
				GameGlobals.PlayerList.AddLast(PI.Player);

				// The session is pumped once per spawned player; if it has ended or Update throws,
				// it is disposed and nulled, and later iterations skip this via continue.
				// Enumeration runs over the SortedList copy, so that is unaffected.
				if (GameGlobals.networkSession == null){continue;}
				try{
					GameGlobals.networkSession.Update();
					if (GameGlobals.networkSession != null && GameGlobals.networkSession.SessionState ==
						NetworkSessionState.Ended){
						GameGlobals.networkSession.Dispose();
						GameGlobals.networkSession=null;
					}
				}
				catch (Exception e){
					GameGlobals.errorMessage = e.Message;
					GameGlobals.networkSession.Dispose();
					GameGlobals.networkSession=null;
				}
			}

			//1人の時敵を作る
			GameGlobals.CpuControlled = false;
			// A single human gets CPU opponents: CPUNum 5 gives 2 of them, and any CPUNum of 4 or
			// less gives 1.
			if (ColorNo == 1){
				GameGlobals.CpuControlled = true;
				LinkedListNode<jPlayerInit> PIP = GameGlobals.CPUPIList.First;
				int MinCPUNum = GameGlobals.CPUNum;
				MinCPUNum -= 3;
				if (MinCPUNum <= 0){
					MinCPUNum = 1;
				}
				for (int I=0;I<MinCPUNum;I++){
					jPlayerInit PI;
					// Existing CPUPIList entries are reused in order so their jPlayerInit data
					// carries over between rounds; new entries are appended only when the list
					// runs short.
					if (PIP != null){
						PI = PIP.Value;
						PIP = PIP.Next;
					}
					else{
						PI = new jPlayerInit();
						GameGlobals.CPUPIList.AddLast(PI);
					}

					float Hue = (ColorNo/6f)%1+ColorNo/6*(1/12f);
					Hue = Hue*360;
					// With CPUNum ≥ 4 the last argument is I+4, so CPUNum 5 gives 4 then 5;
					// otherwise every CPU gets CPUNum itself.
					PI.Player = new jPlayer(
						RandPos(V2Ary),
						null,
						jC.getRGBColorFromHLS(Hue,0.9f,0.5f),
						ColorNo+1,PI,(GameGlobals.CPUNum>=4?(I+4):GameGlobals.CPUNum));
					ColorNo++;
					GameGlobals.PlayerList.AddLast(PI.Player);
				}
			}
		}

		/// <summary>
		/// 更新する
		/// </summary>
		public override void Update(GameTime aGT){
			// During the first 120 frames nothing runs, neither sending, camera nor objects.
			if (InitWaitCnt >= 1){
				InitWaitCnt--;
				return;
			}

			if (!RedyGOF){
				RedyGOF = true;
				jC.SoundMgr.Play("redy");
			}

			// A Move packet goes out once every SendCntMax+1 frames, not every frame.
			if (SendCnt >= 1){
				SendCnt--;
			}
			else{
				SendCnt = GameGlobals.SendCntMax;
				if (GameGlobals.networkSession != null){
					foreach (LocalNetworkGamer Gamer in GameGlobals.networkSession.LocalGamers) {
						jPlayerInit PI = Gamer.Tag as jPlayerInit;
						if (PI != null){
							jPlayer P = PI.Player;
							if (P != null){
								// Field order here is the Move packet layout, and the reading side
								// has to match it. The shared writer is reused for each local
								// gamer because SendData consumes its contents.
								GameGlobals.packetWriter.Write((int)jeMesID.Move);
								GameGlobals.packetWriter.Write(P.Sikaku.Body.Position);
								GameGlobals.packetWriter.Write(P.Sikaku.Body.Rotation);
								GameGlobals.packetWriter.Write((char)P.State);
								GameGlobals.packetWriter.Write(P.TamaV);
								GameGlobals.packetWriter.Write(P.TermF);
								Gamer.SendData(GameGlobals.packetWriter,SendDataOptions.InOrder);
							}
						}
					}
				}
			}

			// With L = CameraInitLen, CameraLen = L gives At = 0.5L and a step of 2 per frame.
			// CameraLen = 0 gives 1.5L and about 0.67, and anything above 1.5L makes At negative,
			// which the 0.5 floor catches.
			float At = GameGlobals.CameraInitLen+ (GameGlobals.CameraInitLen/2f) -GameGlobals.CameraLen;
			float Katamuki = GameGlobals.CameraInitLen/At;
			if (Katamuki<0.5f){Katamuki=0.5f;}
			if (EndF){Katamuki=5f;}

			GameGlobals.CameraLen -= Katamuki;
			// A champion pins the distance at 150, which already satisfies the 70 floor used after
			// the round ends.
			if (GameGlobals.Champ != null){
				GameGlobals.CameraLen = 150;
			}
			if (EndF && GameGlobals.CameraLen < 70){GameGlobals.CameraLen = 70;}
			CamSet();
			jObjMgr.Update();

//ブロードキャストで送るがド

			//終わった勝者
			if (EndF==false && GameGlobals.networkSession != null){
				foreach (LocalNetworkGamer Gamer in GameGlobals.networkSession.LocalGamers) {
					// Only the host decides the round is over, once PlayerList holds at most one
					// entry.
					if (Gamer.IsHost && GameGlobals.PlayerList.Count <= 1){
						// Net effect on CPUNum: −1 when the last player is a CPU or the list is
						// empty, +1 when a human survives, then floored at 1.
						if (GameGlobals.CpuControlled){
							GameGlobals.CPUNum--;
						}

						if (GameGlobals.PlayerList.First != null){
							if (GameGlobals.PlayerList.First.Value.Gamer != null){
								GameGlobals.PlayerList.First.Value.PI.WinNum++;
								GameGlobals.PlayerList.First.Value.PI.NowWinF = true;
								// Five round wins make the survivor champion, and the avatar gets
								// a random preset index from 0 to 30.
								if (GameGlobals.PlayerList.First.Value.PI.WinNum >= 5){
									GameGlobals.PlayerList.First.Value.ChampionF = true;
									if (GameGlobals.PlayerList.First.Value.PI.Ava != null){
										GameGlobals.PlayerList.First.Value.PI.Ava.SetAnim((AvatarAnimationPreset)(jC.Rand.Next()%31));
									}
									GameGlobals.Champ = GameGlobals.PlayerList.First.Value;
								}
								if (GameGlobals.CpuControlled){
									GameGlobals.CPUNum += 1;
									GameGlobals.CPUNum++;
								}
							}
						}

						if (GameGlobals.CPUNum < 1){GameGlobals.CPUNum = 1;}

						// Setting EndF keeps this block from running again, so scores are sent
						// once per round.
						EndF = true;
						// Each Point packet carries one gamer's Id, win count and this-round flag,
						// sent reliably by the host.
						foreach (NetworkGamer Gamer2 in GameGlobals.networkSession.AllGamers){
							jPlayerInit PI = Gamer2.Tag as jPlayerInit;
							if (PI != null){
								GameGlobals.packetWriter.Write((int)jeMesID.Point);
								GameGlobals.packetWriter.Write(Gamer2.Id);
								GameGlobals.packetWriter.Write(PI.WinNum);
								GameGlobals.packetWriter.Write(PI.NowWinF);
								Gamer.SendData(GameGlobals.packetWriter,SendDataOptions.Reliable);
							}
						}

						// The End packet follows all Point packets and carries GameGlobals.Seed.
						GameGlobals.packetWriter.Write((int)jeMesID.End);
						GameGlobals.packetWriter.Write(GameGlobals.Seed);
						Gamer.SendData(GameGlobals.packetWriter,SendDataOptions.Reliable);
					}
				}
			}

			base.Update(aGT);
		}

		/// <summary>
		/// 描画
		/// </summary>
		public override void Draw(GameTime aGT){
			//##############################
			//レンダーターゲットをセット
			GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,GameGlobals.GameInstance.RenderTgt);
			//スプライト描画開始
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			// On the first frame the target is filled white instead of black and captured below,
			// so FBTex exists before it is used as the trail source.
			Texture2D Tex = GameGlobals.GameInstance.BlackTexture;
			if (FirstF){
				Tex = GameGlobals.GameInstance.WhiteTexture;
			}
			//レンダーターゲットに背景（のつもり）を描画する
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Draw(Tex,GameGlobals.GameInstance.DestRect,Color.White);

			//スプライト描画終了
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.End();

			//レンダーターゲットへの描画が終わったら、先ほどのテクスチャ取得
			if (FirstF){
				FirstF = false;
				// The render target has to be unset before GetTexture can return its contents,
				// after which it is set again to keep drawing.
				GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,null);
				GameGlobals.GameInstance.FBTex = GameGlobals.GameInstance.RenderTgt.GetTexture();
				GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,GameGlobals.GameInstance.RenderTgt);
			}

			//スプライト描画開始
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.Additive);

			//取得したテクスチャを前のフレームの残像として描画し、フェードアウトする
			float Num1 = 0.92f;
			// The previous image is added back at 92% brightness, so trails fade: after 10 frames
			// about 0.92^10 ≈ 0.43 remains.
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Draw(
				GameGlobals.GameInstance.FBTex,GameGlobals.GameInstance.DestRect,
				GameGlobals.GameInstance.DestRect,new Color(Num1,Num1,Num1,1.0f));

			//スプライト描画終了
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.End();

			//背景を描画
			DrawBG();

			//前のフレームの残像（レンダーターゲット）に、今回のオブジェクトを描画する
			//スプライト描画開始
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.Additive);

			//今回の描画を実行
			jObjMgr.Draw();

			//スプライト描画終了
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.End();

			// Alpha testing with Greater than 0 discards fully transparent model pixels.
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaBlendOperation =BlendFunction.Add ;
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaTestEnable = true;
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
			GameGlobals.GameInstance.ScreenManager.GraphicsDevice.RenderState.ReferenceAlpha = 0;
		
			//三次元の描画を行う
			jObjMgr.DrawModel();

			GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,null);
			// This capture is used only by the redraw below; FBTex is reassigned from RenderTgtDiv
			// at 416, and that texture becomes next frame's trail source.
			GameGlobals.GameInstance.FBTex = GameGlobals.GameInstance.RenderTgt.GetTexture();
			GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,GameGlobals.GameInstance.RenderTgt);

			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Draw(
				GameGlobals.GameInstance.BlackTexture,GameGlobals.GameInstance.DestRect,Color.White);


			// Drawn over black at alpha 1−0.00705, the frame is darkened very slightly before it
			// is captured as FBDrawTex.
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Draw(
				GameGlobals.GameInstance.FBTex,GameGlobals.GameInstance.DestRect,
				new Color(1,1,1,1-0.007050F));

			GameGlobals.GameInstance.ScreenManager.SpriteBatch.End();
			GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,null);
			GameGlobals.GameInstance.FBDrawTex = GameGlobals.GameInstance.RenderTgt.GetTexture();



			// The finished frame is copied into RenderTgtDiv at DestRectDiv, taking DestRect as
			// the source area.
			GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,GameGlobals.GameInstance.RenderTgtDiv);
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Draw(
				GameGlobals.GameInstance.FBDrawTex,GameGlobals.GameInstance.DestRectDiv,GameGlobals.GameInstance.DestRect,Color.White);
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.End();
			

			GameGlobals.Screens.GraphicsDevice.SetRenderTarget(0,null);
			GameGlobals.GameInstance.FBTex = GameGlobals.GameInstance.RenderTgtDiv.GetTexture();

			// With the target unset, the finished frame is drawn to the screen.
			GameGlobals.GameInstance.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

				GameGlobals.GameInstance.ScreenManager.SpriteBatch.Draw(
					GameGlobals.GameInstance.FBDrawTex,GameGlobals.GameInstance.DestRect,Color.White);

			GameGlobals.GameInstance.ScreenManager.SpriteBatch.End();

			base.Draw(aGT);
		}

		/// <summary>
		/// 背景の描画
		/// </summary>
		private void DrawBG(){
			GameGlobals.GameInstance.basicEffect.View = GameGlobals.ViewMtx;
			GameGlobals.GameInstance.basicEffect.Projection = GameGlobals.ProjectionMtx;
			GameGlobals.GameInstance.basicEffect.World = Matrix.Identity;
			GraphicsDevice.VertexDeclaration = GameGlobals.GameInstance.vertexDeclaration;
			// One vertex stream of VertexPositionTexture, stepped by its size in bytes.
			GraphicsDevice.Vertices[0].SetSource(GameGlobals.GameInstance.vertexBuffer, 0, VertexPositionTexture.SizeInBytes);
			GameGlobals.GameInstance.basicEffect.Texture = GameGlobals.GameInstance.texture;
			GameGlobals.GameInstance.basicEffect.CommitChanges();

			GameGlobals.GameInstance.basicEffect.Begin();
			foreach (EffectPass pass in GameGlobals.GameInstance.basicEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				// Two primitives of a triangle strip form one textured quad from four vertices.
				GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
				pass.End();
			}
			GameGlobals.GameInstance.basicEffect.End();
		}
	}
}
