/*
 * Holds one player's setup: the avatar description bytes in ADD, which the jAvatar constructor
 * reads or fills, plus the win count, the win flag and links to the avatar and player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Solletra
{
    public class jPlayerInit
    {
        public byte[] ADD;
        public int WinNum;
        public bool NowWinF;
        public jAvatar Ava;
        public jPlayer Player;
    }
}
