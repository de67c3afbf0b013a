using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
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
			jG.RX = jG.SM.ScreenCenter.X;
			jG.RY = jG.SM.ScreenCenter.Y;
			//画面内に収まるカメラ位置
			jG.CameraDefLen = jG.RX*(float)Math.Acos(MathHelper.ToRadians(45));
			jG.CameraLen = jG.CameraInitLen;

			//射影行列
			jG.ProjectionMtx = Matrix.CreatePerspectiveFieldOfView(
				// 画角
				MathHelper.ToRadians(45),
				// Aspect比：画面サイズに合わせる
				jG.SM.GraphicsDevice.Viewport.AspectRatio,
				// 近いクリッピング平面
				0.5f,
				// 遠いクリッピング平面
				10000);

			//カメラの位置
			jG.CamPos = new Vector3(0, 0, jG.CameraLen);
			CreatePlayer();
			jG.YureCnt = 0;
			CamSet();

			jC.SoundMgr.Play("kouti");
		}

		/// <summary>
		/// カメラのセット
		/// </summary>
		public void CamSet(){
			//カメラの向きを指定する

			//ピクセルから単位の変換
			float Alfa = (float)Math.Cos(MathHelper.ToRadians(45))*jG.CameraLen;
			jG.AScale = Alfa/jG.RX;		//0.25単位=100ピクセル
			jG.Scale = 1/jG.AScale;

			jG.CamPos.Z = -jG.CameraLen;

			//ラグ付きのはず
			Vector3 cameraPosition = jG.CamPos;
			if (jG.YureCnt >= 1){
				jG.YureCnt--;
				jG.CamPos.X = jC.Range(jC.Rand,-10.1f,10.1f);
				jG.CamPos.Y = jC.Range(jC.Rand,-10.1f,10.1f);
			}

			Vector3 LookAt = Vector3.Zero;
			LookAt = jG.CamPos;
			LookAt.Z = 0;
			//カメラの回転
			Vector3 cameraUpDirection = -Vector3.UnitY;

			//ビュー行列
			jG.ViewMtx = Matrix.CreateLookAt(
				cameraPosition,LookAt,cameraUpDirection);
		}
		
		/// <summary>
		/// ランダムで近くにないX,Y座標を返す
		/// </summary>
		public Vector2 RandPos(LinkedList<Vector2> aPosAry){
			bool First=true;
			Vector2 V2 = Vector2.Zero;

			while (First){	//Create First
				First = false;

				V2 = new Vector2(
					jC.NextF(jG.SyncRand)*2500-1250,
					jC.NextF(jG.SyncRand)*1200-600);

				Vector2 V2a;
				foreach (Vector2 V2P in aPosAry){
					V2a = V2P - V2;
					if (V2a.Length() < 20){		//近いのハケーン
						First = true;
						break;
					}
				}
			}

			aPosAry.AddLast(V2);
			return V2;
		}

		/// <summary>
		/// 敵を作る
		/// </summary>
		public void CreatePlayer(){
			jG.PlayerList.Clear();

			int ColorNo = 0;
			SortedList<byte,NetworkGamer> SL = new SortedList<byte,NetworkGamer>();
			foreach (NetworkGamer Gamer in jG.networkSession.AllGamers){
				SL.Add(Gamer.Id,Gamer);
			}

			LinkedList<Vector2> V2Ary = new LinkedList<Vector2>();
			foreach (KeyValuePair<byte,NetworkGamer> PR in SL) {
				NetworkGamer Gamer = PR.Value;
				jPlayerInit PI = Gamer.Tag as jPlayerInit;
				float Hue = (ColorNo/6f)%1+ColorNo/6*(1/12f);
				Hue = Hue*360;
				PI.Player = new jPlayer(
					RandPos(V2Ary),
					Gamer,
					jC.getRGBColorFromHLS(Hue,0.9f,0.5f),
					ColorNo+1,PI,0);
				ColorNo++;
				jG.PlayerList.AddLast(PI.Player);

				try{
					jG.networkSession.Update();
					if (jG.networkSession.SessionState ==
						NetworkSessionState.Ended){
						jG.networkSession.Dispose();
						jG.networkSession=null;
					}
				}
				catch (Exception e){
					jG.errorMessage = e.Message;
					jG.networkSession.Dispose();
					jG.networkSession=null;
				}
			}

			//1人の時敵を作る
			jG.CPUF = false;
			if (ColorNo == 1){
				jG.CPUF = true;
				LinkedListNode<jPlayerInit> PIP = jG.CPUPIList.First;
				int MinCPUNum = jG.CPUNum;
				MinCPUNum -= 3;
				if (MinCPUNum <= 0){
					MinCPUNum = 1;
				}
				for (int I=0;I<MinCPUNum;I++){
					jPlayerInit PI;
					if (PIP != null){
						PI = PIP.Value;
						PIP = PIP.Next;
					}
					else{
						PI = new jPlayerInit();
						jG.CPUPIList.AddLast(PI);
					}

					float Hue = (ColorNo/6f)%1+ColorNo/6*(1/12f);
					Hue = Hue*360;
					PI.Player = new jPlayer(
						RandPos(V2Ary),
						null,
						jC.getRGBColorFromHLS(Hue,0.9f,0.5f),
						ColorNo+1,PI,(jG.CPUNum>=(4)?(I+4):jG.CPUNum));
					ColorNo++;
					jG.PlayerList.AddLast(PI.Player);
				}
			}
		}

		/// <summary>
		/// 更新する
		/// </summary>
		public override void Update(GameTime aGT){
			if (InitWaitCnt >= 1){
				InitWaitCnt--;
				return;
			}

			if (!RedyGOF){
				RedyGOF = true;
				jC.SoundMgr.Play("redy");
			}

			if (SendCnt >= 1){
				SendCnt--;
			}
			else{
				SendCnt = jG.SendCntMax;
				if (jG.networkSession != null){
					foreach (LocalNetworkGamer Gamer in jG.networkSession.LocalGamers) {
						jPlayerInit PI = Gamer.Tag as jPlayerInit;
						if (PI != null){
							jPlayer P = PI.Player;
							if (P != null){
								jG.packetWriter.Write(1);
								jG.packetWriter.Write(P.Sikaku.Body.Position);
								jG.packetWriter.Write(P.Sikaku.Body.Rotation);
								jG.packetWriter.Write((char)P.State);
								jG.packetWriter.Write(P.TamaV);
								jG.packetWriter.Write(P.TermF);
								Gamer.SendData(jG.packetWriter,SendDataOptions.InOrder);
							}
						}
					}
				}
			}

			float At = jG.CameraInitLen+ (jG.CameraInitLen/2f) -jG.CameraLen;
			float Katamuki = jG.CameraInitLen/At;
			if (Katamuki<0.5f){Katamuki=0.5f;}
			if (EndF){Katamuki=5f;}

			jG.CameraLen -= Katamuki;
			if (jG.Champ != null){
				jG.CameraLen = 150;
			}
			if (EndF && jG.CameraLen < 70){jG.CameraLen = 70;}
			CamSet();
			jObjMgr.Update();

//ブロードキャストで送るがド

			//終わった勝者
			if (EndF==false && jG.networkSession != null){
				foreach (LocalNetworkGamer Gamer in jG.networkSession.LocalGamers) {
					if (Gamer.IsHost && jG.PlayerList.Count <= 1){
						if (jG.CPUF){
							jG.CPUNum--;
						}

						if (jG.PlayerList.First != null){
							if (jG.PlayerList.First.Value.Gamer != null){
								jG.PlayerList.First.Value.PI.WinNum++;
								jG.PlayerList.First.Value.PI.NowWinF = true;
								if (jG.PlayerList.First.Value.PI.WinNum >= 5){
									jG.PlayerList.First.Value.ChampionF = true;
									if (jG.PlayerList.First.Value.PI.Ava != null){
										jG.PlayerList.First.Value.PI.Ava.SetAnim((AvatarAnimationPreset)(jC.Rand.Next()%31));
									}
									jG.Champ = jG.PlayerList.First.Value;
								}
								if (jG.CPUF){
									jG.CPUNum += 1;
									jG.CPUNum++;
								}
							}
						}

						if (jG.CPUNum < 1){jG.CPUNum = 1;}

						EndF = true;
						foreach (NetworkGamer Gamer2 in jG.networkSession.AllGamers){
							jPlayerInit PI = Gamer2.Tag as jPlayerInit;
							if (PI != null){
								jG.packetWriter.Write(4);
								jG.packetWriter.Write(Gamer2.Id);
								jG.packetWriter.Write(PI.WinNum);
								jG.packetWriter.Write(PI.NowWinF);
								Gamer.SendData(jG.packetWriter,SendDataOptions.Reliable);
							}
						}

						jG.packetWriter.Write(2);
						jG.packetWriter.Write(jG.Seed);
						Gamer.SendData(jG.packetWriter,SendDataOptions.Reliable);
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
			jG.SM.GraphicsDevice.SetRenderTarget(0,jG.GS.RenderTgt);
			//スプライト描画開始
			jG.GS.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			Texture2D Tex = jG.GS.BlackTexture;
			if (FirstF){
				Tex = jG.GS.WhiteTexture;
			}
			//レンダーターゲットに背景（のつもり）を描画する
			jG.GS.ScreenManager.SpriteBatch.Draw(Tex,jG.GS.DestRect,Color.White);

			//スプライト描画終了
			jG.GS.ScreenManager.SpriteBatch.End();

			//レンダーターゲットへの描画が終わったら、先ほどのテクスチャ取得
			if (FirstF){
				FirstF = false;
				jG.SM.GraphicsDevice.SetRenderTarget(0,null);
				jG.GS.FBTex = jG.GS.RenderTgt.GetTexture();
				jG.SM.GraphicsDevice.SetRenderTarget(0,jG.GS.RenderTgt);
			}

			//スプライト描画開始
			jG.GS.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.Additive);

			//取得したテクスチャを前のフレームの残像として描画し、フェードアウトする
			float Num1 = 0.92f;
			jG.GS.ScreenManager.SpriteBatch.Draw(
				jG.GS.FBTex,jG.GS.DestRect,
				jG.GS.DestRect,new Color(Num1,Num1,Num1,1.0f));

			//スプライト描画終了
			jG.GS.ScreenManager.SpriteBatch.End();

			//背景を描画
			DrawBG();

			//前のフレームの残像（レンダーターゲット）に、今回のオブジェクトを描画する
			//スプライト描画開始
			jG.GS.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.Additive);

			//今回の描画を実行
			jObjMgr.Draw();

			//スプライト描画終了
			jG.GS.ScreenManager.SpriteBatch.End();

			jG.GS.ScreenManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			jG.GS.ScreenManager.GraphicsDevice.RenderState.AlphaBlendOperation =BlendFunction.Add ;
			jG.GS.ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			jG.GS.ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			jG.GS.ScreenManager.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
			jG.GS.ScreenManager.GraphicsDevice.RenderState.AlphaTestEnable = true;
			jG.GS.ScreenManager.GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
			jG.GS.ScreenManager.GraphicsDevice.RenderState.ReferenceAlpha = 0;
		
			//三次元の描画を行う
			jObjMgr.DrawModel();

			jG.SM.GraphicsDevice.SetRenderTarget(0,null);
			jG.GS.FBTex = jG.GS.RenderTgt.GetTexture();
			jG.SM.GraphicsDevice.SetRenderTarget(0,jG.GS.RenderTgt);

			jG.GS.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			jG.GS.ScreenManager.SpriteBatch.Draw(
				jG.GS.BlackTexture,jG.GS.DestRect,Color.White);


			jG.GS.ScreenManager.SpriteBatch.Draw(
				jG.GS.FBTex,jG.GS.DestRect,
				new Color(1,1,1,1-0.007050F));

			jG.GS.ScreenManager.SpriteBatch.End();
			jG.SM.GraphicsDevice.SetRenderTarget(0,null);
			jG.GS.FBDrawTex = jG.GS.RenderTgt.GetTexture();



			jG.SM.GraphicsDevice.SetRenderTarget(0,jG.GS.RenderTgtDiv);
			jG.GS.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			jG.GS.ScreenManager.SpriteBatch.Draw(
				jG.GS.FBDrawTex,jG.GS.DestRectDiv,jG.GS.DestRect,Color.White);
			jG.GS.ScreenManager.SpriteBatch.End();
			

			jG.SM.GraphicsDevice.SetRenderTarget(0,null);
			jG.GS.FBTex = jG.GS.RenderTgtDiv.GetTexture();

			jG.GS.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

				jG.GS.ScreenManager.SpriteBatch.Draw(
					jG.GS.FBDrawTex,jG.GS.DestRect,Color.White);

			jG.GS.ScreenManager.SpriteBatch.End();

			base.Draw(aGT);
		}

		/// <summary>
		/// 背景の描画
		/// </summary>
		private void DrawBG(){
			jG.GS.basicEffect.View = jG.ViewMtx;
			jG.GS.basicEffect.Projection = jG.ProjectionMtx;
			jG.GS.basicEffect.World = Matrix.Identity;
			GraphicsDevice.VertexDeclaration = jG.GS.vertexDeclaration;
			GraphicsDevice.Vertices[0].SetSource(jG.GS.vertexBuffer, 0, VertexPositionTexture.SizeInBytes);
			jG.GS.basicEffect.Texture = jG.GS.texture;
			jG.GS.basicEffect.CommitChanges();

			jG.GS.basicEffect.Begin();
			foreach (EffectPass pass in jG.GS.basicEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
				pass.End();
			}
			jG.GS.basicEffect.End();
		}
	}
}
