/*
 * Holds static state shared across the game: the game, screen manager and screen instances, camera
 * and arena values, player lists, the network session, packet buffers, and assorted counters and
 * flags.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Solletra
{
    static public class GameGlobals
    {

        public static Game Game;
        public static DemoBaseXNA.ScreenSystem.ScreenManager Screens;
        public static jSolletra GameInstance;
        /// <summary>
        /// Passed as the drawing scale to every PlayerShape brush.
        /// </summary>
        public static float Scale = 1.0f;

        /// <summary>
        /// PlayerShape removes a shape once the absolute value of X passes RangeX * AScale or the
        /// absolute value of Y passes RangeY * AScale.
        /// </summary>
        public static float RangeX, RangeY, AScale;

        public static float CameraInitLen = 2000;
        /// <summary>
        /// PlayerShape skips the bounds check for human players that are not local only while
        /// CameraLen is zero or more.
        /// </summary>
        public static float CameraLen, CameraDefLen;

        public static Matrix ViewMtx;
        public static Matrix ProjectionMtx;
        public static Vector3 CamPos = Vector3.Zero;

        public const int maxGamers = 6;

        public const int maxLocalGamers = 4;

        public static LinkedList<jPlayer> PlayerList = new LinkedList<jPlayer>();

        public static bool NoNetF = false;
        public static NetworkSession networkSession = null;

        public static string errorMessage = null;
        public static bool SippaiF;
        public static bool NoCreateF;


        public static jSeqMgr SeqMgr;

        public static bool CpuControlled = false;

        public static jPlayer Champ;

        public static Color BlackZero = new Color(0, 0, 0, 0);

        /// <summary>
        /// One writer and one reader are reused for every packet.
        /// </summary>
        public static PacketWriter packetWriter = new PacketWriter();
        public static PacketReader packetReader = new PacketReader();

        public static System.Random SyncRand;

        public static int Seed;
        public static int CPUNum = 1;
        public static int WaitDrawCnt;

        public static int YureCnt = 0;

        public static NetworkSessionType NetSessionType = NetworkSessionType.PlayerMatch;

        public static LinkedList<jPlayerInit> CPUPIList = new LinkedList<jPlayerInit>();

        public static int SendCntMax = 5;

    }
}
