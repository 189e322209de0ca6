// Stand-in for NAudio.Vorbis.VorbisWaveReader (BGMPlayer.Play): NAudio.Vorbis is not served here.
// It hands the decoding to NVorbis and gives NAudio a float sample provider. The stream it is given
// may not seek (an entry of a zip archive), so it is read into memory first. SamplePosition can be
// set so a track can start again. Dispose releases the decoder, and the given stream when asked to.
using System.IO;
using NAudio.Wave;
using NVorbis;

namespace NAudio.Vorbis
{
    public class VorbisWaveReader : ISampleProvider, System.IDisposable
    {
        private readonly VorbisReader Reader;
        private readonly Stream SourceStream;

        public WaveFormat WaveFormat { get; }

        public VorbisWaveReader(Stream sourceStream, bool closeOnDispose)
        {
            SourceStream = closeOnDispose ? sourceStream : null;
            var memory = new MemoryStream();
            sourceStream.CopyTo(memory);
            memory.Position = 0;
            Reader = new VorbisReader(memory, true);
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(Reader.SampleRate, Reader.Channels);
        }

        /// <summary>Position in samples per channel.</summary>
        public long SamplePosition
        {
            get => Reader.SamplePosition;
            set => Reader.SamplePosition = value;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            return Reader.ReadSamples(buffer, offset, count);
        }

        public void Dispose()
        {
            Reader.Dispose();
            SourceStream?.Dispose();
        }
    }
}
