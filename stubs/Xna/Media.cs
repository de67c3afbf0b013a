/*
 * Stand-in for XNA Framework 3.1's media: videos, the music player and the media library. Nothing
 * is decoded or heard. A video plays for its Duration (a placeholder has none); the local media
 * library is the user's Music folder, an album for each folder in it and a song for each file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing
    }

    public enum MediaSourceType
    {
        LocalDevice
    }

    public class Video
    {
        internal Video()
        {
        }

        /// <summary>
        /// Always zero in this stub, where XNA gives the video's real length. So a video played
        /// without IsLooped reports Stopped at the first State read after Play.
        /// </summary>
        public TimeSpan Duration
        {
            get { return TimeSpan.Zero; }
        }
    }

    public class VideoPlayer
    {
        private readonly Texture2D texture = new Texture2D(null, 1, 1);
        private readonly Stopwatch playing = new Stopwatch();
        private Video video;

        public bool IsLooped { get; set; }
        public float Volume { get; set; }

        public MediaState State
        {
            get
            {
                if (video != null && !IsLooped && playing.Elapsed >= video.Duration)
                {
                    Stop();
                }
                return video == null ? MediaState.Stopped : MediaState.Playing;
            }
        }

        public void Play(Video video)
        {
            this.video = video;
            playing.Restart();
        }

        public void Stop()
        {
            video = null;
            playing.Reset();
        }

        /// <summary>
        /// Always the same blank 1x1 texture, made with a null graphics device, where XNA returns
        /// the video's current frame.
        /// </summary>
        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public class Song
    {
        internal Song()
        {
        }

        internal Song(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class SongCollection : ReadOnlyCollection<Song>
    {
        internal SongCollection(IList<Song> songs)
            : base(songs)
        {
        }
    }

    public class Album
    {
        internal Album(string folder)
        {
            Songs = new SongCollection(Directory.GetFiles(folder).OrderBy(f => f).Select(f => new Song(Path.GetFileNameWithoutExtension(f))).ToList());
        }

        public SongCollection Songs { get; private set; }
    }

    public class AlbumCollection : ReadOnlyCollection<Album>
    {
        internal AlbumCollection(IList<Album> albums)
            : base(albums)
        {
        }
    }

    public class MediaSource
    {
        internal MediaSource()
        {
        }

        public MediaSourceType MediaSourceType
        {
            get { return MediaSourceType.LocalDevice; }
        }

        public static IList<MediaSource> GetAvailableMediaSources()
        {
            return new List<MediaSource> { new MediaSource() };
        }
    }

    public class MediaLibrary
    {
        public MediaLibrary(MediaSource mediaSource)
        {
            string music = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            List<Album> albums = new List<Album>();
            if (music.Length > 0 && Directory.Exists(music))
            {
                albums = Directory.GetDirectories(music).OrderBy(d => d).Select(d => new Album(d)).ToList();
            }
            Albums = new AlbumCollection(albums);
        }

        public AlbumCollection Albums { get; private set; }
    }

    public static class MediaPlayer
    {
        public static MediaState State { get; private set; }
        public static float Volume { get; set; }
        public static bool IsShuffled { get; set; }
        public static bool IsRepeating { get; set; }
        public static bool IsVisualizationEnabled { get; set; }

        /// <summary>
        /// The song last played, until Stop.
        /// </summary>
        public static Song ActiveSong { get; private set; }

        public static void Play(Song song)
        {
            ActiveSong = song;
            State = MediaState.Playing;
        }

        public static void Stop()
        {
            ActiveSong = null;
            State = MediaState.Stopped;
        }
    }
}
