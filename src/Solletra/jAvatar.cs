/*
 * Builds and animates one avatar. The constructor picks a description, creates an animation for
 * each preset value 0 to 30, and creates the renderer. Update advances only the current animation
 * by the frame time in jC.GTime and counts FaceCnt down to the next random face. Draw renders that
 * same animation's bones with the current expression.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

using Cmn;

namespace Solletra
{
    public class jAvatar
    {
        public static Model DummyModel;
        /// <summary>
        /// Holds the number of Update calls left before the next random face; at zero or below,
        /// Update rerolls the face and resets the count.
        /// </summary>
        public int FaceCnt = 0;

        public static void Load()
        {
            DummyModel = GameGlobals.Screens.ContentManager.Load<Model>("Content/Model/Dummy");
        }
        private AvatarDescription avatarDescription;
        private AvatarExpression AE = new AvatarExpression();
        private AvatarAnimation[] avatarAnimation;
        private AvatarAnimationPreset CurentAAP = AvatarAnimationPreset.Wave;
        private AvatarRenderer avatarRenderer;

        /// <summary>
        /// The description comes from aAD first, then from the bytes in aPI.ADD. Failing both, a
        /// random description is made and its bytes are written back into aPI.ADD, so later builds
        /// from that jPlayerInit get the same look.
        /// </summary>
        public jAvatar(AvatarDescription aAD, jPlayerInit aPI)
        {
            if (aAD != null)
            {
                avatarDescription = aAD;
            }
            else if (aPI != null && aPI.ADD != null)
            {
                avatarDescription = new AvatarDescription(aPI.ADD);
            }
            else
            {
                avatarDescription = AvatarDescription.CreateRandom();
                if (aPI != null)
                {
                    aPI.ADD = avatarDescription.Description;
                }
            }
            // The array is indexed by (int)preset, which is how Update and Draw find the current
            // animation.
            avatarAnimation = new AvatarAnimation[31];
            for (int i = 0; i < 31; i++)
            {
                avatarAnimation[i] = new AvatarAnimation((AvatarAnimationPreset)i);
            }
            avatarRenderer = new AvatarRenderer(avatarDescription);
        }

        public void SetAnim(AvatarAnimationPreset AAP)
        {
            // Setting the same preset again leaves the face unchanged; only a change of preset
            // rerolls it.
            if (CurentAAP != AAP)
            {
                CurentAAP = AAP;
                RandFace();
            }

        }

        public void RandFace()
        {
            AE.LeftEye = (AvatarEye)jC.Rand.Next(0, 14);
            AE.RightEye = (AvatarEye)jC.Rand.Next(0, 14);
            AE.LeftEyebrow = (AvatarEyebrow)jC.Rand.Next(0, 5);
            AE.RightEyebrow = (AvatarEyebrow)jC.Rand.Next(0, 5);
            AE.Mouth = (AvatarMouth)jC.Rand.Next(0, 14);
        }

        public void Update()
        {
            avatarAnimation[(int)CurentAAP].Update(jC.GTime.ElapsedGameTime, true);
            if (FaceCnt <= 0)
            {
                RandFace();
                // The next interval comes from jC.Rand.Next(50, 500). At the 17 ms fixed step, 50
                // updates last about 0.85 seconds and 500 about 8.5.
                FaceCnt = jC.Rand.Next(50, 500);
            }
            else
            {
                FaceCnt--;
            }
        }
        public void Draw(Matrix ViewMtx, Matrix ProjectionMtx, Matrix WorldMtx)
        {

            // Depth testing is turned on, blending and alpha test off, and sampler 0 set to wrap
            // on every draw, so the avatar does not depend on states left by earlier drawing.
            GameGlobals.Screens.GraphicsDevice.RenderState.DepthBufferEnable = true;
            GameGlobals.Screens.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            GameGlobals.Screens.GraphicsDevice.RenderState.AlphaTestEnable = false;
            GameGlobals.Screens.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            GameGlobals.Screens.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            avatarRenderer.World = WorldMtx;
            avatarRenderer.Projection = ProjectionMtx;
            avatarRenderer.View = ViewMtx;
            avatarRenderer.Draw(avatarAnimation[(int)CurentAAP].BoneTransforms, AE);
        }

    }
}
