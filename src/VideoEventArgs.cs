/*
 * Event payloads for video playback: whether a video loaded, whether it is playing, and the play
 * position in milliseconds and in normalized form. Each value is set once by the constructor and
 * is read-only outside its class.
 */
using System;

namespace JalviZa
{
    public class VideoLoadEventArgs : EventArgs
    {
        public bool Loaded { get; private set; }

        public VideoLoadEventArgs(bool loaded)
        {
            Loaded = loaded;
        }
    }

    public class VideoPlayStateEventArgs : EventArgs
    {
        public bool IsPlaying { get; private set; }

        public VideoPlayStateEventArgs(bool isPlaying)
        {
            IsPlaying = isPlaying;
        }
    }

    public class VideoPlayingEventArgs : EventArgs
    {
        public float PlayTimeMs { get; private set; }
        public float PlayTimeNormalized { get; private set; }

        public VideoPlayingEventArgs(float playTimeMs, float playTimeNormalized)
        {
            PlayTimeMs = playTimeMs;
            PlayTimeNormalized = playTimeNormalized;
        }
    }
}
