/*
 * Runs one player square in a Farseer physics match. The square is driven by a local gamepad, by a
 * simple AI when no gamer is given, or by neither for a remote gamer. Each frame Update copies the
 * main body onto a tracking body, reads input or AI choices, and moves between Normal, Dash and
 * Burst using timers and a cooldown. It also fires bullets in Normal, steers the body with capped
 * impulses and nudges it toward any networked target pose. Two enlarged geometries, one per attack
 * state, are switched on only in their state and report hits through the collision handlers. Draw
 * paints the active attack area, DrawModel poses the avatar from the counters, and Term disposes
 * the extra physics objects and removes the player from the shared list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using System;
using System.Collections.Generic;
using System.Text;
using DemoBaseXNA.DrawingSystem;
using Microsoft.Xna.Framework.Net;

namespace Solletra
{
	public class jPlayer : Cmn.jObj
	{
		/// <summary>
		/// Frames of hit recovery; a hit sets YarareCnt to this, and Update counts it down while
		/// limiting steering force.
		/// </summary>
		public  const	int	YarareCntMax	= 200;
		public  const	int	YarareBlendCnt	= 30;

		public			PlayerShape               Sikaku;
			
		public			int                   PID;
		public			int                   GID;
		public			bool                  SousaF;
		public			bool                  AIF;			
		public			jeState               State;
		public			jeState               BKState;
		public			Geom                  GeomBurst;
		public			Geom                  GeomDash;
		public			Body                  HevBody;
		public			RectangleBrush        BrushBurst;
		public			RectangleBrush        BrushDash;

		/// <summary>
		/// Dash and Burst each last their max plus one frame, since the post-decrement test fires
		/// only after the counter passes zero.
		/// </summary>
		public			int                   DashCntMax	= 250;
		public			int                   DashCnt;
						
		public			int                   BurstCntMax	= 250;
		public			int                   BurstCnt;
						
		public			int                   ShotCnt;



		/// <summary>
		/// Frames of cooldown after Dash or Burst ends; no new attack starts until it reaches zero.
		/// </summary>
		public			int                   KoutyokuCntMax	= 125;
		public			int                   KoutyokuCnt;



		public			int                   YarareCnt;
		public			jPlayer               TgtPlayer;
		public			Vector2               MoveV		=Vector2.Zero;
		public			Vector2               TamaV		=Vector2.Zero;
		public			Color                 TamaCol;

		public			NetworkGamer          Gamer;
		public			LocalNetworkGamer     LocalGamer;
		public			jPlayerInit           PI;
		public			bool                  ChampionF;
		public			int                   AILV;

		/// <summary>
		/// At -1 the network pose correction in Update is off; any value of zero or more turns it
		/// on using the Next fields.
		/// </summary>
		public			int                   NextCnt =-1;
		public			Vector2               NextPos;
		public			Vector2               NextVel;
		public			float                 NextRot;
		public			float                 NextAV;

		public			Vector2               MaePos;
		public			Vector2               MaeVel;
		public			float                 MaeRot;
		public			float                 MaeAV;

		public jPlayer( Vector2 aPos,
						NetworkGamer aGamer,
						Color aCol,
						int aGID,
						jPlayerInit aPI,
						int aAILV
			)
		{
			Gamer =aGamer;
			PI    =aPI;
			bool LcF =false;

			AIF =false;
			AILV=aAILV;

			AvatarDescription Ad =null;

			// A null gamer makes an AI player and a local gamer gets gamepad control through its
			// PlayerIndex. A remote gamer leaves both flags false, so Update reads no input and
			// runs no AI for it.
			if( aGamer == null )
			{
				AIF =true;						
			}
			else if( aGamer.IsLocal )
			{
				LocalGamer =aGamer as LocalNetworkGamer;

				PID =(int)LocalGamer.SignedInGamer.PlayerIndex;

				LcF =true;

				Ad =LocalGamer.SignedInGamer.Avatar;
			}

			// The avatar is built once per jPlayerInit and kept on it, so a later jPlayer made
			// with the same init reuses it.
			if( PI.Ava == null )
			{
				PI.Ava =new jAvatar( Ad, aPI );
			}

			GID     =aGID;


			SousaF  =LcF;			
			

			Sikaku  =new PlayerShape( aPos,
								 GameGlobals.BlackZero,
								 aCol,
								 Vector2.Zero,
								 GID,
								 this,
								 1.0f,
								 0.0f
								 );

			TamaCol =aCol;						
						
			// A second body is set to the player's body every frame in Update and carries the dash
			// geometry, so the dash area moves with the player.
			HevBody =BodyFactory.Instance.
				                     CreateRectangleBody( GameGlobals.GameInstance.PhysicsSimulator,
														  Sikaku.Width,
														  Sikaku.Height,
														  3.0f
														);
			HevBody.Tag      =Sikaku;
			HevBody.Position =Sikaku.Body.Position;
			HevBody.Rotation =Sikaku.Body.Rotation;



			float WkBurstWAI =5.0f;
			float WkDashWAI  =3.0f;


			// The burst area is five times the player's size and sits on the player's own body.
			// Cat10 against Cat11 means it only meets dash areas, and it stays off until Burst
			// starts.
			GeomBurst =GeomFactory.Instance.CreateRectangleGeom( GameGlobals.GameInstance.PhysicsSimulator,
																 Sikaku.Body,
																 Sikaku.Width  * WkBurstWAI,
																 Sikaku.Height * WkBurstWAI,
																 0.0f
																);
			GeomBurst.CollisionGroup      =GID;
			GeomBurst.CollisionCategories =CollisionCategory.Cat10;
			GeomBurst.CollidesWith        =CollisionCategory.Cat11;
			GeomBurst.CollisionEnabled    =false;
			GeomBurst.RestitutionCoefficient=1.0f;
			GeomBurst.FrictionCoefficient  =0.1f;
			GeomBurst.OnCollision         +=new CollisionEventHandler( BurstOnCollision );




			// The dash area is three times the player's size and sits on the tracking body. Cat11
			// against Cat1 lets it meet ordinary shapes, and it stays off until Dash starts.
			GeomDash =GeomFactory.Instance.CreateRectangleGeom( GameGlobals.GameInstance.PhysicsSimulator,
															    HevBody,
															    Sikaku.Width  * WkDashWAI,
																Sikaku.Height * WkDashWAI,
																0.0f
															  );
			GeomDash.CollisionGroup      =GID;
			GeomDash.CollisionCategories =CollisionCategory.Cat11;
			GeomDash.CollidesWith        =CollisionCategory.Cat1;
			GeomDash.CollisionEnabled    =false;
			GeomDash.RestitutionCoefficient=1.0f;
			GeomDash.FrictionCoefficient  =0.1f;
			GeomDash.OnCollision+=new CollisionEventHandler( DashOnCollision );

			BrushBurst =new RectangleBrush( ( int )( Sikaku.Width  * WkBurstWAI ),
										    ( int )( Sikaku.Height * WkBurstWAI ),
										    GameGlobals.BlackZero,
											new Color( 255, 255, 255, 255 )
										  );
			BrushBurst.Load( GameGlobals.Screens.GraphicsDevice );


		   BrushDash =new RectangleBrush( 
										  ( int )( Sikaku.Width  * WkDashWAI ),
										  ( int )( Sikaku.Height * WkDashWAI ),
											GameGlobals.BlackZero,
											new Color( 50, 120, YarareBlendCnt )
										  );
			BrushDash.Load( GameGlobals.Screens.GraphicsDevice );											  
		}

		/// <summary>
		/// Fires when the burst area touches a shape whose player is dashing. That body is pushed
		/// with force 50000 along the line from geometry1's body to geometry2's, and its player
		/// gets full hit recovery, an animation and a random hit sound. Returning false for
		/// anything else lets Farseer drop the contact.
		/// </summary>
		public bool BurstOnCollision( Geom geometry1,
									  Geom geometry2,
									  ContactList contactList )
		{
			PlayerShape WkSK =geometry2.Body.Tag as PlayerShape;

			jPlayer WkPly =WkSK.Player;

			if( WkPly != null &&
				WkPly.State == jeState.Dash )
			{
				Vector2 WkVel   =geometry2.Body.Position - geometry1.Body.Position;

				// Coincident centres give no direction, so no push is applied and the contact is
				// dropped.
				if( WkVel.Length() >= 0.0001f )
				{
					WkVel.Normalize();

					WkSK.Body.ApplyForce( WkVel * 50000.0f );

					if( WkPly != null )
					{
						//プレイヤー（Dash状態）を殴った

						WkPly.YarareCnt =YarareCntMax;

						if( WkPly.PI.Ava != null )
						{
							WkPly.PI.Ava.SetAnim( ( AvatarAnimationPreset )26 );
						}

						string[] ASnds ={"b","b2","b3"};

						Cmn.jC.SoundMgr.Play( ASnds[ Cmn.jC.Rand.Next( 0, ASnds.Length ) ] );	
					}
	
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Fires when the dash area touches a Cat1 shape. A Normal player is put into hit recovery,
		/// while an ownerless shape such as a bullet has its collision group cleared and turns
		/// white. Every path returns true, so the contact is always kept.
		/// </summary>
		public bool DashOnCollision( Geom geometry1,
									 Geom geometry2,
									 ContactList contactList )
		{
			PlayerShape WkSK =geometry2.Body.Tag as PlayerShape;

			jPlayer WkPly =WkSK.Player;

			if( WkPly == null ||
				WkPly.State == jeState.Normal )
			{
				Vector2 WkVel   =WkSK.Body.Position - geometry1.Body.Position;

				if( WkVel.Length() >= 0.0001f )
				{
					WkVel.Normalize();

					if( WkPly != null )
					{
						WkPly.YarareCnt =YarareCntMax;

						if( WkPly.PI.Ava != null )
						{
							WkPly.PI.Ava.SetAnim( ( AvatarAnimationPreset )26 );
						}

						string[] ASnds ={"ref","ref2","ref3"};

						Cmn.jC.SoundMgr.Play( ASnds[ Cmn.jC.Rand.Next( 0, ASnds.Length ) ], true );	
					}
					else
					{
						// Clearing the group lets the bullet collide with shapes of any group
						// afterwards, the shooter's included.
						if( WkSK.Geom.CollisionGroup != 0 )
						{
							//殴ったけど誰も殴っていない以上はリリースする

							WkSK.Geom.CollisionGroup =0;

							WkSK.Brush =PlayerShape.WhiteBrush;
						}

						string[] ASnds ={"ref","ref2","ref3"};

						Cmn.jC.SoundMgr.Play( ASnds[ Cmn.jC.Rand.Next( 0, ASnds.Length ) ], true );	
					}

				}


				return true;
			}

			return true;
		}
	

		public override void Update()
		{				
			bool DashRequestF =false;
			bool BurstRequestF=false;

			// Puts the dash area's body onto the player before this frame's state checks.
			HevBody.Position       =Sikaku.Body.Position;
			HevBody.LinearVelocity =Sikaku.Body.LinearVelocity;

			HevBody.Rotation       =Sikaku.Body.Rotation;
			HevBody.AngularVelocity=Sikaku.Body.AngularVelocity;

			if( SousaF )
			{
				// The trigger wins over the shoulder button when both are held.
				if( Cmn.jC.InputMgr.GPS[ PID ].Triggers.Right >= 0.5f )
				{
					DashRequestF =true;
				}
				else if( Cmn.jC.InputMgr.GPS[ PID ].Buttons.RightShoulder == ButtonState.Pressed )
				{
					BurstRequestF =true;
				}

				MoveV =new Vector2( Cmn.jC.InputMgr.GPS[ PID ].ThumbSticks.Left.X,
								   -Cmn.jC.InputMgr.GPS[ PID ].ThumbSticks.Left.Y	  
						          );

				float WkX =0.0f;
				float WkY =0.0f;

				if( Cmn.jC.InputMgr.GPS[ PID ].DPad.Up == ButtonState.Pressed )
				{
					WkY-=1.0f;
				}

				if( Cmn.jC.InputMgr.GPS[ PID ].DPad.Down == ButtonState.Pressed )
				{
					WkY++;
				}

				if( Cmn.jC.InputMgr.GPS[ PID ].DPad.Left == ButtonState.Pressed )
				{
					WkX-=1.0f;
				}

				if( Cmn.jC.InputMgr.GPS[ PID ].DPad.Right == ButtonState.Pressed )
				{
					WkX++;
				}

				// Any D-pad press overrides the stick with a unit direction; for example Up plus
				// Right gives (0.707, -0.707).
				Vector2 WkV =new Vector2( WkX, WkY );
				
				if( WkV.Length() > 0.0001f )
				{
					WkV.Normalize();

					MoveV =WkV;		
				}


				if( MoveV.Length() > 1.0f )
				{
					MoveV.Normalize();
				}

				// Multiplies by the fourth power of the length, so magnitude becomes length to the
				// fifth: a half-tilted stick gives 0.5^5 ≈ 0.031, and full tilt stays 1.
				MoveV =MoveV * MoveV.Length() * MoveV.Length()* MoveV.Length()* MoveV.Length();

				TamaV =new Vector2( Cmn.jC.InputMgr.GPS[ PID ].ThumbSticks.Right.X,
								   -Cmn.jC.InputMgr.GPS[ PID ].ThumbSticks.Right.Y	  
						          );

				if( WkV.Length() > 0.0001f )
				{
					WkV.Normalize();

					TamaV =WkV;		
				}

				if( TamaV.Length() > 1.0f )
				{
					TamaV.Normalize();
				}
			}
						
			if( AIF )
			{
				// The first flag is set every frame with one CPU or at AILV 7, and the second flag
				// with two CPUs or at AILV 8. From four CPUs, either flag can also come from a 1
				// in 250 chance.
				if( GameGlobals.CPUNum >= 4 && 
					Cmn.jC.Rand.Next() % 250 == 0 ||
					AILV == 7 || GameGlobals.CPUNum == 1 )
				{
					DashRequestF =true;
				}
				else if( GameGlobals.CPUNum >= 4 && 
						 Cmn.jC.Rand.Next() % 250 == 0 ||
						 AILV == 8 || GameGlobals.CPUNum == 2 )
				{
					BurstRequestF =true;
				}

				if( TgtPlayer != null )
				{				
					// From AILV 9, a Normal AI reacts to its target's state. At AILV 11 a dashing
					// target draws the burst flag, and otherwise the dash flag. At AILV 9 a Normal
					// target draws the burst flag.
					if( AILV >= 9 && State == jeState.Normal )
					{
						switch( TgtPlayer.State )
						{
							case jeState.Dash:
								{
									if( AILV == 11 )
									{
										BurstRequestF =true;
									}
									else
									{
										DashRequestF =true;
									}
								}
								break;
							case jeState.Burst:
								{
								}
								break;
							case jeState.Normal:
								{
									if( AILV == 9 )
									{
										BurstRequestF =true;
									}
								}
								break;
						}						
					}
				}

				bool TgtF  =false;
				Vector2 TgtV =Vector2.Zero;
			
				if( TgtPlayer != null )
				{
					// The AI chases only in these pairings: Normal after a Burst target, Dash
					// after a Normal target, Burst after a Dash target. Otherwise TgtV stays zero
					// and it heads for the origin.
					switch( State )
					{
						case jeState.Normal:
							{
								if( TgtPlayer.State == jeState.Burst )
								{
									TgtF =true;
								}
							}
							break;
						case jeState.Dash:
							{
								if( TgtPlayer.State == jeState.Normal )
								{
									TgtF =true;
								}
							}
							break;
						case jeState.Burst:
							{
								if( TgtPlayer.State == jeState.Dash )
								{
									TgtF =true;
								}
							}
							break;
					}	
					
					if( TgtF )
					{
						TgtV =TgtPlayer.Sikaku.Body.Position;
					}
				}

				// Aims at the target from the position predicted 0.4 ahead; being closer than 1
				// unit gives no movement.
				MoveV =TgtV - ( Sikaku.Body.Position + Sikaku.Body.LinearVelocity * 0.4f );
		
				if( MoveV.Length() > 1.0f )
				{
					MoveV.Normalize();
				}
				else
				{
					MoveV =Vector2.Zero;
				}								

				if( GameGlobals.CPUNum >= 3 )
				{
					// With three or more CPUs, a new target is picked when none is set or by a 1
					// in 100 chance each frame. The list walk may land on this player itself. From
					// AILV 7, half the picks are forced to the first player in the list.
					if( TgtPlayer == null || Cmn.jC.Rand.Next() % 100 == 0 )
					{
						LinkedListNode<jPlayer> Nd =GameGlobals.PlayerList.First;

						int Cnt =GameGlobals.PlayerList.Count;

						if( Cnt >= 1 )
						{
							int Idx =Cmn.jC.Rand.Next() % Cnt;

							if( AILV >= 7 )
							{
								if( Cmn.jC.Rand.Next() % 2 == 0 )
								{
									Idx =0;
								}
							}

							for( int i =0;i < Idx;i++ )
							{
								Nd =Nd.Next;
							}

							TgtPlayer =Nd.Value;
						}
					}
				}

				if( TgtPlayer != null && GameGlobals.CPUNum >= 3 )
				{
					// Aim points at the target, shortened by a random factor and turned by a
					// random angle from Range between -1 and 1, so AI shots spread.
					TamaV =TgtPlayer.Sikaku.Body.Position - Sikaku.Body.Position;

					if( TamaV.Length() > 0.0001f )
					{
						TamaV.Normalize();
						TamaV *= Cmn.jC.NextF( Cmn.jC.Rand );

						Matrix Mtx =Matrix.CreateRotationZ( Cmn.jC.Range( Cmn.jC.Rand, -1.0f, 1.0f ) );
				
						TamaV =Vector2.Transform( TamaV, Mtx );
					}
					else
					{
						TamaV =Vector2.Zero;
					}
				}
			}

			if( KoutyokuCnt > 0 )
			{			
				KoutyokuCnt--;
			}


			// Only from Normal with the cooldown done: the trigger flag enters Burst and the
			// shoulder flag enters Dash.
			if( State == jeState.Normal && KoutyokuCnt <= 0 )
			{
				if( DashRequestF )
				{
					State =jeState.Burst;
				}
				else if( BurstRequestF )
				{
					State =jeState.Dash;
				}
			}

			// Entry actions run once, on the frame the state changes: enable the matching area,
			// reset its timer and set an animation. Dash also stops the player's own geometry from
			// colliding with Cat1 shapes.
			if( State != BKState )
			{
				switch( State )
				{
					case jeState.Normal:
						{
						}
						break;
					case jeState.Dash:
						{						
							GeomDash.CollisionEnabled =true;

							Sikaku.Geom.CollidesWith &=~CollisionCategory.Cat1;	

							DashCnt =DashCntMax;
							
							if( PI.Ava != null )
							{
								PI.Ava.SetAnim( ( AvatarAnimationPreset )15 );							
							}
						}
						break;
					case jeState.Burst:
						{
							GeomBurst.CollisionEnabled =true;
						
							BurstCnt =BurstCntMax;

							if( PI.Ava != null )
							{
								PI.Ava.SetAnim( ( AvatarAnimationPreset )27 );							
							}
						}
						break;
				}
			}

			BKState =State;

			if( State == jeState.Dash )
			{
				// Post-decrement means a counter starting at 250 ends on the 251st check at -1,
				// which then starts the cooldown.
				if( DashCnt-- <= 0 )
				{
					State     =jeState.Normal;
					KoutyokuCnt=KoutyokuCntMax;
				}
			}

			if( State == jeState.Burst )
			{
				if( BurstCnt-- <= 0 )
				{
					State     =jeState.Normal;
					KoutyokuCnt=KoutyokuCntMax;
				}
			}

			// Every Normal frame turns both areas off and restores Cat1 collisions.
			if( State == jeState.Normal )
			{
				GeomBurst.CollisionEnabled =false;
				GeomDash.CollisionEnabled  =false;

				Sikaku.Geom.CollidesWith |= CollisionCategory.Cat1;

				// Aim beyond 0.4 fires an ownerless shape five units ahead in the player's group.
				// It launches with the aim plus the player's velocity, and ShotCnt spaces shots 10
				// frames apart.
				if( TamaV.Length() > 0.4f && ShotCnt <= 0 )
				{
					ShotCnt =10;

					new PlayerShape( Sikaku.Body.Position + TamaV * 5.0f,
								GameGlobals.BlackZero,
							    TamaCol,
								TamaV * 150000.0f + Sikaku.Body.LinearVelocity * 200.0f,
							    GID,
							    null,
								10.0f,
								Sikaku.Body.Rotation
							    );
				}
			}
		
			if( ShotCnt > 0 )
			{
				ShotCnt--;
			}
			else
			{
				if( State == jeState.Normal )
				{
					if( PI.Ava != null )
					{
						PI.Ava.SetAnim( ( AvatarAnimationPreset )9 );
					}
				}
			}				
						
			// Applies an impulse toward the wanted velocity of MoveV times 400, capped by hit
			// recovery. The cap is 90 times the recovered fraction: YarareCnt 100 of 200 gives 45,
			// and just after a hit it is near zero.
			Vector2 WkVel  =MoveV * 400.0f - Sikaku.Body.LinearVelocity;
			
			float	WkLen  =WkVel.Length();

			if( WkLen >= 0.0001f )
			{
				WkVel.Normalize();
			}

			if( YarareCnt > 0 )
			{
				YarareCnt--;
			}

			float YarareWAI =1.0f - YarareCnt / ( float )YarareCntMax;

			float YarareLen =YarareWAI * 90.0f;

			if( WkLen >= YarareLen )
			{
				WkLen =YarareLen;
			}

			WkVel *= WkLen;
		
			if( WkVel.Length() > 0.0001f )
			{
				Sikaku.Body.ApplyImpulse( WkVel );	
			}
			
			// If the body is 2 or more units from NextPos, it is pushed toward NextPos from the
			// position predicted 0.1 ahead, with strength equal to the distance plus 10. Rotation
			// is pushed only when NextRot is at least 0.1 above the current angle.
			if( NextCnt >= 0 )
			{		
				if( ( NextPos - Sikaku.Body.Position ).Length() >= 2.0f )
				{
					Vector2 WkDiff =NextPos - ( Sikaku.Body.Position + Sikaku.Body.LinearVelocity * 0.1f );

					float WkVLen =WkDiff.Length();
					
					if( WkVLen > float.Epsilon )
					{
						WkDiff.Normalize();
					} 
					
					if( WkVLen >= 0.1f )
					{
						WkVLen +=10.0f;				

						Sikaku.Body.ApplyImpulse( WkDiff * WkVLen );	
					}
				}

				if( NextRot - Sikaku.Body.Rotation >= 0.1f )
				{
					float WkARD =NextRot - ( Sikaku.Body.Rotation + Sikaku.Body.AngularVelocity * 0.1f );
					
					if( WkARD >= 0.01f )
					{
						Sikaku.Body.ApplyAngularImpulse( WkARD );	
					}
				} 	
			}
			
			// Damps spin by 2% each frame.
			Sikaku.Body.AngularVelocity *= 0.98f;


			// Truncates rotation and angular velocity toward zero to three decimals; for example
			// 1.23456 becomes 1.234, and -0.0009 becomes 0.
			Sikaku.Body.Rotation *= 1000.0f;		

			int WkRotI =( int )Sikaku.Body.Rotation;

			Sikaku.Body.Rotation =WkRotI / 1000.0f;		

			Sikaku.Body.AngularVelocity *= 1000.0f;
			
			int WkRotAI =( int )Sikaku.Body.AngularVelocity	;

			Sikaku.Body.AngularVelocity =WkRotAI / 1000.0f;
		
			// A remote player never refreshes MoveV, so its leftover movement fades by 20% each
			// frame.
			MoveV *= 0.8f;

			if( PI.Ava != null )
			{
				PI.Ava.Update();
			}

			base.Update();					
		}

		/// <summary>
		/// Draws the active attack area at the body's screen position, found by projecting the body
		/// through the global view and projection.
		/// </summary>
		public override void Draw()
		{
			if( Sikaku != null )
			{

				Vector3 P3 =GameGlobals.Screens.Game.GraphicsDevice.Viewport.Project( 
						 new Vector3( Sikaku.Body.Position.X, Sikaku.Body.Position.Y, 0.0f ),
						 GameGlobals.ProjectionMtx, GameGlobals.ViewMtx, Matrix.Identity );

				Vector2 P2 =new Vector2(  P3.X, P3.Y );
		

				if( State == jeState.Burst )
				{			
					BrushBurst.Draw( GameGlobals.Screens.SpriteBatch,
									 P2,			
									 Sikaku.Body.Rotation,
									 GameGlobals.Scale
								   );
				}
				else if( State == jeState.Dash )
				{				
					BrushDash.Draw( GameGlobals.Screens.SpriteBatch,
									P2,			
									Sikaku.Body.Rotation,
									GameGlobals.Scale
								   );
				}
			}	

			base.Draw();	
		}

		public override void DrawModel()
		{
			if( Sikaku != null )
			{
				// Base avatar pose: scaled by 50, turned half a turn about Z and lifted 40 on Y.
				Matrix Mtx =Matrix.CreateScale( 50.0f );

				Mtx =Matrix.Multiply( Mtx, Matrix.CreateRotationZ( ( float )Math.PI ) );			


				Mtx.Translation =new Vector3( 0.0f, 40.0f, 0.0f );


				// Hit recovery flips the avatar about X; a full counter is one full turn, and the
				// turn shrinks as the counter runs down.
				float WkAngle =( float )YarareCnt / ( float )YarareCntMax;



				float WkBurstWAI =( float )BurstCnt / ( float )BurstCntMax;
				float WkDashWAI  =( float )DashCnt  / ( float )DashCntMax;
				
				float WkWAI =WkBurstWAI > WkDashWAI ? WkBurstWAI : WkDashWAI;



				float WkKoutyokuWAI =( float )KoutyokuCnt / ( float )KoutyokuCntMax;
				float WkKA          =-WkKoutyokuWAI * ( float )Math.PI * 2.0f;

				// Spins about Y by the larger of the Burst and Dash fractions. If the cooldown
				// fraction is larger, it turns the other way by that fraction instead.
				if( WkWAI >= WkKoutyokuWAI )
				{
					WkKA =WkWAI * MathHelper.TwoPi;
				}

				// A champion stays at the base pose instead of following the body.
				if( ! ChampionF )
				{	
				   Mtx =Matrix.Multiply( Mtx, Matrix.CreateRotationX( WkAngle * MathHelper.TwoPi ) );
				   Mtx =Matrix.Multiply( Mtx, Matrix.CreateRotationY( WkKA ) );
				   Mtx =Matrix.Multiply( Mtx, Matrix.CreateRotationZ( Sikaku.Body.Rotation ) );
				   Mtx.Translation +=new Vector3( Sikaku.Body.Position.X, Sikaku.Body.Position.Y, 0.0f );
				}


				if( PI.Ava != null )
				{			
					PI.Ava.Draw( GameGlobals.ViewMtx, GameGlobals.ProjectionMtx, Mtx );
				}

				// Shows the gamertag over networked players while the match's initial wait counter
				// is at least 1. Local players appear gold at full size, others white at half.
				if( GameGlobals.SeqMgr.InGame != null &&
					GameGlobals.SeqMgr.InGame.InitWaitCnt >= 1 &&
					Gamer != null
					)
				{
					StringBuilder WkSB =new StringBuilder( 100 );

					WkSB.AppendFormat( Gamer.Gamertag );
				
					Vector3 P3 =GameGlobals.Screens.Game.GraphicsDevice.Viewport.Project( 
							 new Vector3( Sikaku.Body.Position.X,Sikaku.Body.Position.Y, 0.0f ),
							 GameGlobals.ProjectionMtx, GameGlobals.ViewMtx, Matrix.Identity );

					Vector2 P2 =new Vector2(  P3.X, P3.Y );
					
					Color WkCol =Color.White;
					float WkMLL =0.5f;

					if( Gamer.IsLocal )
					{
						WkCol =Color.Gold;
						WkMLL =1.0f;
					}

					Cmn.jC.FontDMgr.Add( new Cmn.jFontBuf( Cmn.jC.FontDMgr.UmeFont, WkSB.ToString(), P2, WkCol, WkMLL ) );
				}
			}
			
			base.DrawModel();	
		}

		public override void Term()
		{
			// Shake and death sound play only while at least two players are listed, this one
			// included, because removal comes afterwards.
			if( GameGlobals.PlayerList.Count >= 2 )
			{
				foreach( SignedInGamer WkD in SignedInGamer.SignedInGamers )
				{
					Cmn.jC.InputMgr.ShotVibration( WkD.PlayerIndex, 0.5f, 0.5f, 0.1 );
				}
			}

			if( GameGlobals.PlayerList.Count >= 2 )
			{						
				string[] ADeads ={"dead1","dead2","dead3"};

				Cmn.jC.SoundMgr.Play( ADeads[ Cmn.jC.Rand.Next( 0, ADeads.Length ) ] );				

				GameGlobals.YureCnt =10;
			} 

			// Releases the geometries and tracking body made in the constructor.
			GeomBurst.Dispose();
			GeomDash.Dispose();
			HevBody.Dispose();



			GameGlobals.PlayerList.Remove( this );

			base.Term();			
		}
	}	
}
