// Stand-in for the Unity engine's video player (not Unity's code): it opens a local MP4, takes its
// duration from the file's mvhd box and keeps a play clock. Nothing is decoded or drawn.
using System;
using System.IO;
using UnityStandIn;

namespace UnityStandIn
{
    /// <summary>Reads the movie duration from an MP4's moov/mvhd box.</summary>
    public static class Mp4
    {
        public static double? DurationMs(string path)
        {
            try
            {
                using FileStream file = File.OpenRead(path);
                using BinaryReader reader = new BinaryReader(file);
                return FindMvhd(reader, 0, file.Length);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        static double? FindMvhd(BinaryReader reader, long start, long end)
        {
            long position = start;
            while (position + 8 <= end)
            {
                reader.BaseStream.Position = position;
                long size = ReadUInt32(reader);
                string type = new string(reader.ReadChars(4));
                long header = 8;
                if (size == 1) { size = (long)ReadUInt64(reader); header = 16; }
                else if (size == 0) size = end - position;
                if (size < header) return null;
                if (type == "moov") return FindMvhd(reader, position + header, position + size);
                if (type == "mvhd")
                {
                    int version = reader.ReadByte();
                    reader.ReadBytes(3);
                    if (version == 1) { reader.ReadBytes(16); uint scale1 = ReadUInt32(reader); return ReadUInt64(reader) * 1000.0 / scale1; }
                    reader.ReadBytes(8);
                    uint scale = ReadUInt32(reader);
                    return ReadUInt32(reader) * 1000.0 / scale;
                }
                position += size;
            }
            return null;
        }

        static uint ReadUInt32(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        static ulong ReadUInt64(BinaryReader reader) => (ulong)ReadUInt32(reader) << 32 | ReadUInt32(reader);
    }

    /// <summary>A play clock in real time, stopping at the end of the clip.</summary>
    public sealed class PlayClock
    {
        double baseMs;
        float startedAt = -1;

        public double DurationMs { get; set; }

        public bool Playing => startedAt >= 0 && Now < DurationMs;

        public double Now
        {
            get
            {
                double t = startedAt >= 0 ? baseMs + (Engine.RealTime - startedAt) * 1000.0 : baseMs;
                return Math.Min(t, DurationMs);
            }
        }

        public void Play()
        {
            if (Playing) return;
            baseMs = Now;
            if (baseMs >= DurationMs) baseMs = 0;
            startedAt = Engine.RealTime;
        }

        public void Pause()
        {
            baseMs = Now;
            startedAt = -1;
        }

        public void Seek(double ms)
        {
            baseMs = Math.Max(0, Math.Min(ms, DurationMs));
            if (startedAt >= 0) startedAt = Engine.RealTime;
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        PlayClock clock = new PlayClock();
        string source;

        public string url
        {
            get => source;
            set
            {
                source = value;
                clock = new PlayClock();
                isPrepared = false;
            }
        }

        bool isPrepared;
        public bool isPlaying => clock.Playing;
        public double time => clock.Now / 1000.0;
        public double length => clock.DurationMs / 1000.0;
        public RenderTexture targetTexture;

        public void Play()
        {
            // Unity prepares an unprepared player when Play is called and starts once ready. Here
            // preparing is reading the duration at once, and a url without a readable duration
            // logs an error and nothing plays.
            if (!isPrepared)
            {
                double? duration = Mp4.DurationMs(url);
                if (duration == null)
                {
                    Debug.LogError("VideoPlayer cannot play url: " + url);
                    return;
                }
                clock.DurationMs = duration.Value;
                isPrepared = true;
            }
            clock.Play();
        }

        public void Pause() => clock.Pause();
    }
}
