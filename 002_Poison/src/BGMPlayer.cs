using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Poison
{
    class BGMPlayer
    {
        public DirectSoundOut DirectSound { get; private set; }
        public MultiContentManager ContentManager { get; private set; }
        public float Volume { get; private set; }
        public FadeInOutSampleProvider FadeProvider { get; private set; }
        public NAudio.Vorbis.VorbisWaveReader Reader { get; private set; }

        public BGMPlayer(MultiContentManager contentManager, float volume)
        {
            ContentManager = contentManager;
            // This is the output latency in milliseconds.
            DirectSound = new DirectSoundOut(500);
            DirectSound.PlaybackStopped += PlaybackStopped;
            Volume = volume;
        }
        /// <summary>
        /// Each call builds a new provider chain and re-initialises the same output device. The
        /// previous track's reader, and the stream it reads, are disposed once the device has
        /// switched to the new one.
        /// </summary>
        public void Play(string path)
        {
            var previous = Reader;
            Reader = new NAudio.Vorbis.VorbisWaveReader(ContentManager.ContentDirectories.OpenStream(path), true);
            var volumeProvider = new VolumeSampleProvider(Reader) { Volume = Volume };
            FadeProvider = new FadeInOutSampleProvider(volumeProvider);
            DirectSound.Init(FadeProvider);
            previous?.Dispose();
            DirectSound.Play();

        }
        public void BeginFadeOut()
        {
            // The fade-out takes 500 ms. Call this only after Play has run, because FadeProvider
            // is null before then.
            FadeProvider.BeginFadeOut(500);
        }
        void PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Rewinding and restarting whenever playback stops makes the track loop. After a
            // fade-out it carries on, now silent.
            Reader.SamplePosition = 0;
            DirectSound.Play();
        }
    }
}
