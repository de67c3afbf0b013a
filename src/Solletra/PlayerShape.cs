/*
 * Wraps a Farseer rectangle body and geom as a game object. With a player it is that player's
 * small mount; without one it is a larger block. The constructor places the shape and applies a
 * one-time force, and OnCollision marks the player and plays a sound on hard impacts. Update sets
 * TermF once the shape leaves the arena bounds, Draw projects its position to the screen for its
 * brush, and Term disposes the physics objects and ends the owning player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

using Cmn;

namespace Solletra
{
    public class PlayerShape : jObj
    {
        public Body Body;
        public Geom Geom;
        public jPlayer Player;
        public DemoBaseXNA.DrawingSystem.RectangleBrush Brush ;
        /// <summary>
        /// Load makes this static 50 x 80 brush, the same integer size that a block's brush gets
        /// from 50 and 50 * 1.618 = 80.9.
        /// </summary>
        public static DemoBaseXNA.DrawingSystem.RectangleBrush WhiteBrush;
        public float Width;
        public float Height;

        public static void Load()
        {
            WhiteBrush = new DemoBaseXNA.DrawingSystem.RectangleBrush(50, 80, new Color(19, 17, 20), new Color(200, 190, 230));
            WhiteBrush.Load(GameGlobals.Screens.GraphicsDevice);
        }
        public PlayerShape(Vector2 aPos, Color aCol, Color aColWaku, Vector2 aSV, int CG, jPlayer aPlayer, float mass, float aRot)
        {
            Player = aPlayer;
            // Player mounts are 15 x 20. Blocks are 50 x 80.9 in physics, and the int casts below
            // cut their brush to 50 x 80.
            Width = 15;
            Height = 20;
            if (aPlayer == null)
            {
                Width = 50;
                Height = Width * 1.618f;
            }
            Body = BodyFactory.Instance.CreateRectangleBody(GameGlobals.GameInstance.PhysicsSimulator, Width, Height, mass);
            Body.Tag = this;

            // Adds an offset to the position the factory gave the body rather than replacing it.
            Body.Position = Body.Position + aPos;
            // This is a one-time force that acts only on the next simulation step.
            Body.ApplyForce(aSV);

            Body.Rotation = aRot;

            Geom = GeomFactory.Instance.CreateRectangleGeom(GameGlobals.GameInstance.PhysicsSimulator, Body, Width, Height, 0);
            Geom.RestitutionCoefficient = 0.9f;
            Geom.FrictionCoefficient = 0.2f;
            Geom.CollisionGroup = CG;
            Geom.OnCollision += new CollisionEventHandler(OnCollision);
            if (aPlayer == null)
            {
                // Blocks take category Cat1 and list Cat3 to Cat31 in CollidesWith, which leaves
                // out Cat1 and Cat2. Player shapes take Cat2 and list All.
                Geom.CollisionCategories = CollisionCategory.Cat1;
                Geom.CollidesWith = CollisionCategory.Cat3 | CollisionCategory.Cat4 | CollisionCategory.Cat5 | CollisionCategory.Cat6 | CollisionCategory.Cat7 | CollisionCategory.Cat8 | CollisionCategory.Cat9 | CollisionCategory.Cat10 |
                            CollisionCategory.Cat11 | CollisionCategory.Cat12 | CollisionCategory.Cat13 | CollisionCategory.Cat14 | CollisionCategory.Cat15| CollisionCategory.Cat16 | CollisionCategory.Cat17 | 
                            CollisionCategory.Cat18 | CollisionCategory.Cat19 | CollisionCategory.Cat20 | CollisionCategory.Cat21 | CollisionCategory.Cat22 | CollisionCategory.Cat23| 
                            CollisionCategory.Cat24 | CollisionCategory.Cat25 | CollisionCategory.Cat26 | CollisionCategory.Cat27 | CollisionCategory.Cat28| CollisionCategory.Cat29 | 
                            CollisionCategory.Cat30 | CollisionCategory.Cat31;
            }
            else
            {
                Geom.CollisionCategories = CollisionCategory.Cat2;
                Geom.CollidesWith = CollisionCategory.All;
            }
            Brush = new DemoBaseXNA.DrawingSystem.RectangleBrush((int)Width, (int)Height, aCol, aColWaku);
            Brush.Load(GameGlobals.Screens.GraphicsDevice);
        }

        public bool OnCollision(Geom geometry1, Geom geometry2, ContactList contactList)
        {
            if (Player != null)
            {
                // Any contact, however soft, sets the player's YarareCnt to 200.
                Player.YarareCnt = 200;
                // Only when the other body's speed exceeds 100 does jC.Rand pick one of the three
                // hit sounds to play.
                if (geometry2.Body.LinearVelocity.Length() > 100)
                {
                    string[] HIT = new string[3]{"hit", "hit2", "hit3"};
                    jC.SoundMgr.Play(HIT[jC.Rand.Next(0, 3)], true);
                }
            }
            // Returning true lets Farseer keep the contact and resolve the collision.
            return true;
        }

        public override void Update()
        {
            bool ExecF = true;
            // For a player that is neither local nor AI, the bounds check is skipped while
            // CameraLen is zero or more, unless that player's Gamer has left the session.
            if (Player != null && GameGlobals.CameraLen >= 0 && Player.LocalGamer == null && !Player.AIF)
            {
                ExecF = false;
                if (Player.Gamer != null)
                {
                    if (Player.Gamer.HasLeftSession == true)
                    {
                        ExecF = true;
                    }
                }
            }
            if (ExecF == true)
            {
                // For example, with RangeX 640 and AScale 1.5, an X beyond 960 or below -960 sets
                // TermF.
                if (Body.Position.X > GameGlobals.RangeX * GameGlobals.AScale)
                {
                    TermF = true;
                }
                else if (Body.Position.X < -GameGlobals.RangeX * GameGlobals.AScale)
                {
                    TermF = true;
                }
                if (Body.Position.Y > GameGlobals.RangeY * GameGlobals.AScale)
                {
                    TermF = true;
                }
                else if (Body.Position.Y < -GameGlobals.RangeY * GameGlobals.AScale)
                {
                    TermF = true;
                }
            }
            base.Update();
        }

        public override void Draw()
        {
            // The world matrix is the identity because the body position is already in world
            // space; the z of the result is dropped.
            Vector3 aPos3 = GameGlobals.Screens.Game.GraphicsDevice.Viewport.Project(
                new Vector3(Body.Position.X, Body.Position.Y, 0),
                GameGlobals.ProjectionMtx, GameGlobals.ViewMtx,
                Matrix.Identity);

            Vector2 aPos = new Vector2(aPos3.X, aPos3.Y);
            // ワールド空間からスクリーン空間に変換
            Brush.Draw(GameGlobals.Screens.SpriteBatch, aPos, Body.Rotation,GameGlobals.Scale);
            base.Draw();
        }

        public override void Term()
        {
            // Ending a mount also sets TermF on its player.
            Body.Dispose();
            Geom.Dispose();
            if (Player != null)
            {
                Player.TermF = true;
            }
            base.Term();
        }
    }
}
