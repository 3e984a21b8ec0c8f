// Stand-in for AVPro Video (not its code): MediaPlayer opens a local MP4, reads its duration from
// the mvhd box, keeps a play clock and raises its events on the main thread. Nothing is decoded
// or drawn; DisplayUGUI and ApplyToMesh only hold their player.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandIn;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None = 0, LoadFailed = 100 }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { ReadyToPlay, FirstFrameReady, Error, FinishedSeeking }
    }

    public interface IMediaControl
    {
        void Stop();
        void CloseVideo();
        void Seek(float timeMs);
        void SeekFast(float timeMs);
        bool IsSeeking();
        bool IsPlaying();
        float GetCurrentTimeMs();
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        public enum FileLocation { AbsolutePathOrURL }

        readonly PlayClock clock = new PlayClock();
        readonly Queue<(MediaPlayerEvent.EventType, ErrorCode)> pending = new Queue<(MediaPlayerEvent.EventType, ErrorCode)>();
        bool seeking;

        /// <summary>
        /// Nothing reads m_Muted in this stub and no audio plays, so setting it has no effect,
        /// unlike AVPro Video, which mutes the player's audio with it.
        /// </summary>
        public bool m_Muted;
        /// <summary>
        /// PauseMediaOnAppPause is kept but never acted on here, so nothing pauses when the
        /// application pauses, unlike AVPro Video, which pauses the media then.
        /// </summary>
        public bool PauseMediaOnAppPause { get; set; } = true;
        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();
        public IMediaControl Control => this;
        public IMediaInfo Info => this;
        public bool VideoOpened { get; private set; }
        public string m_VideoPath { get; private set; }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            CloseVideo();
            m_VideoPath = path;
            double? duration = Mp4.DurationMs(path);
            if (duration == null)
            {
                Debug.LogError("[AVProVideo] Error: Loading failed. File not found or not a video: " + path);
                pending.Enqueue((MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed));
                return false;
            }
            clock.DurationMs = duration.Value;
            clock.Seek(0);
            VideoOpened = true;
            pending.Enqueue((MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None));
            pending.Enqueue((MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None));
            if (autoPlay) Play();
            return true;
        }

        /// <summary>Events come a frame after what causes them, on the main thread.</summary>
        void Update()
        {
            if (seeking)
            {
                seeking = false;
                pending.Enqueue((MediaPlayerEvent.EventType.FinishedSeeking, ErrorCode.None));
            }
            while (pending.Count > 0)
            {
                var (type, error) = pending.Dequeue();
                Events.Invoke(this, type, error);
            }
        }

        public void Play()
        {
            if (VideoOpened) clock.Play();
        }

        public void Pause() => clock.Pause();

        public void Stop() => clock.Pause();

        public void CloseVideo()
        {
            clock.Pause();
            clock.DurationMs = 0;
            VideoOpened = false;
            seeking = false;
            pending.Clear();
        }

        public void Seek(float timeMs)
        {
            clock.Seek(timeMs);
            seeking = true;
        }

        public void SeekFast(float timeMs) => Seek(timeMs);

        public bool IsSeeking() => seeking;

        public bool IsPlaying() => VideoOpened && clock.Playing;

        public float GetCurrentTimeMs() => (float)clock.Now;

        public float GetDurationMs() => (float)clock.DurationMs;
    }

    public class DisplayUGUI : MaskableGraphic
    {
        public MediaPlayer CurrentMediaPlayer { get; set; }
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class ApplyToMesh : MonoBehaviour
    {
        public MediaPlayer Player { get; set; }
    }
}
