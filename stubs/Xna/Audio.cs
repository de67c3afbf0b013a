/*
 * Stand-in for XNA Framework 3.1's sound effects. There is no sound device here, so a sound
 * plays silently and is over at once.
 */
namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        internal SoundEffect()
        {
        }

        public bool Play()
        {
            return true;
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance();
        }
    }

    public class SoundEffectInstance
    {
        internal SoundEffectInstance()
        {
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
