// Stand-in for NAudio.Wave.DirectSoundOut (BGMPlayer): Windows' DirectSound output device, of which
// there is none here. Play reads the provider on a background thread at the pace a device plays it
// and drops the samples; when the provider gives no more data it stops and raises PlaybackStopped,
// as the device does. Init while playing switches to the new provider.
// The game compiles this file itself (NAudio.Core holds a Windows-only type of the same name).
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.Wave;

namespace NAudio.Wave
{
    public class DirectSoundOut
    {
        private readonly object Sync = new object();
        private readonly int Latency;
        private ISampleProvider Provider;
        private bool Playing;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public DirectSoundOut(int latency)
        {
            Latency = latency;
        }

        public void Init(ISampleProvider provider)
        {
            lock (Sync)
            {
                Provider = provider;
            }
        }

        public void Play()
        {
            lock (Sync)
            {
                if (Playing || Provider is null)
                {
                    return;
                }
                Playing = true;
                new Thread(Run) { IsBackground = true }.Start();
            }
        }

        private void Run()
        {
            var clock = Stopwatch.StartNew();
            var played = 0.0;
            var buffer = new float[0];
            while (true)
            {
                lock (Sync)
                {
                    var format = Provider.WaveFormat;
                    // Reads a tenth of a second at a time.
                    var count = Math.Max(1, format.SampleRate * format.Channels / 10);
                    if (buffer.Length < count)
                    {
                        buffer = new float[count];
                    }
                    var read = Provider.Read(buffer, 0, count);
                    if (read <= 0)
                    {
                        Playing = false;
                        // Raised inside the lock so that a handler restarting playback does not race a new Init.
                        PlaybackStopped?.Invoke(this, new StoppedEventArgs());
                        return;
                    }
                    played += (double)read / (format.SampleRate * format.Channels);
                }
                var ahead = played - Latency / 1000.0 - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
        }
    }
}
