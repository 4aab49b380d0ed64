// Stand-in for LibVLCSharp's MediaPlayer: plays nothing, keeps state, volume and a play clock.
using System.Diagnostics;

namespace LibVLCSharp
{
    public enum VLCState
    {
        NothingSpecial,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Ended,
        Error
    }

    public class MediaPlayer
    {
        private readonly Stopwatch clock = new Stopwatch();
        private long timeOffset;

        public VLCState State { get; private set; } = VLCState.NothingSpecial;

        public int Volume { get; private set; } = 100;

        public bool IsPlaying
        {
            get { return State == VLCState.Playing; }
        }

        // Milliseconds played; advances with real time while playing.
        public long Time
        {
            get { return timeOffset + clock.ElapsedMilliseconds; }
            set
            {
                timeOffset = value < 0 ? 0 : value;
                clock.Reset();
                if (IsPlaying)
                {
                    clock.Start();
                }
            }
        }

        public void SetVolume(int volume)
        {
            Volume = volume < 0 ? 0 : volume;
        }

        public void Play()
        {
            // The state goes straight to Playing, even with no media. The real player moves
            // through Opening and Buffering asynchronously.
            State = VLCState.Playing;
            clock.Start();
        }

        public void Pause()
        {
            State = VLCState.Paused;
            clock.Stop();
        }

        public void Stop()
        {
            State = VLCState.Stopped;
            clock.Reset();
            timeOffset = 0;
        }
    }
}
