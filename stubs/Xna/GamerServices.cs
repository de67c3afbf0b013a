// Stand-in for the console's gamer services: profile sign-in, the Guide (sign-in, game invite and
// marketplace screens, and the billing answer behind IsTrialMode) and avatars. It is a plain
// stand-in: no console is behind it, no screen is ever shown and nothing is ever bought.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>A plain component; the services it would pump need no pumping here.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        // The billing answer: false = not purchased. Nothing in the stub ever sets it.
        private static bool purchased = false;

        public static bool IsTrialMode { get { return !purchased; } }
        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// Signs in the next profile at once: "Player1" on pad One, "Player2" on pad Two, and so
        /// on up to four.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            int count = Gamer.SignedInGamers.Count;
            if (count < 4)
            {
                Gamer.SignIn(new SignedInGamer("Player" + (count + 1), (PlayerIndex)count));
            }
        }

        /// <summary>There is no friends list to show, so this does nothing.</summary>
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        /// <summary>The billing stand-in answers unpaid, so this changes nothing.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        private static List<SignedInGamer> signedInGamers = new List<SignedInGamer>();

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>The profiles Guide.ShowSignIn has signed in, in sign-in order.</summary>
        public static ReadOnlyCollection<SignedInGamer> SignedInGamers
        {
            get { return signedInGamers.AsReadOnly(); }
        }

        public string Gamertag { get; private set; }
        public object Tag { get; set; }

        internal static void SignIn(SignedInGamer gamer)
        {
            signedInGamers.Add(gamer);
        }
    }

    public class SignedInGamer : Gamer
    {
        /// <summary>Makes a profile without signing it in; only ShowSignIn signs in.</summary>
        public SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            Avatar = AvatarDescription.CreateRandom();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
        public AvatarDescription Avatar { get; private set; }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class AvatarDescription
    {
        public AvatarDescription(byte[] data)
        {
            Description = data;
        }

        /// <summary>The description's bytes; 2000 for a random one.</summary>
        public byte[] Description { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[2000];
            Random.Shared.NextBytes(data);
            return new AvatarDescription(data);
        }
    }

    /// <summary>An animation that never moves: every bone stays at the identity.</summary>
    public class AvatarAnimation
    {
        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
            Matrix[] bones = new Matrix[71];
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = Matrix.Identity;
            }
            BoneTransforms = new ReadOnlyCollection<Matrix>(bones);
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
        }
    }

    public class AvatarRenderer
    {
        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        /// <summary>Draws nothing.</summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }
    }

    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
        public AvatarMouth Mouth { get; set; }
    }

    /// <summary>Values 0 to 30.</summary>
    public enum AvatarAnimationPreset
    {
        Stand, Wave, Clap, Cheer, Bow, Nod, ShakeHead, Shrug, Point, Laugh, Cry,
        Angry, Surprised, Think, Yawn, Stretch, Jump, Dance, Spin, Kneel, Sit,
        LookAround, Fall, GetUp, Punch, Kick, Wince, Victory, Defeat, Salute, Idle
    }

    /// <summary>Values 0 to 13.</summary>
    public enum AvatarEye
    {
        Neutral, Blink, Closed, Happy, Sad, Angry, Surprised,
        Confused, Sleepy, LookLeft, LookRight, LookUp, LookDown, Wink
    }

    /// <summary>Values 0 to 4.</summary>
    public enum AvatarEyebrow
    {
        Neutral, Raised, Lowered, Angry, Sad
    }

    /// <summary>Values 0 to 13.</summary>
    public enum AvatarMouth
    {
        Neutral, Smile, Frown, Open, Laugh, Sad, Angry,
        Surprised, Pout, Grin, Yawn, TongueOut, Kiss, Talk
    }
}
