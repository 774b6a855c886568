// Stand-in (macOS frameworks): the sound the stand-in's devices make: a WAV file with no samples.
using System.IO;

namespace AVFoundation
{
    static class Silence
    {
        internal static void WriteWav(string path, int sampleRate, int channels, int bitsPerSample)
        {
            var blockAlign = channels * bitsPerSample / 8;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF"u8);
                writer.Write(36);
                writer.Write("WAVEfmt "u8);
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)bitsPerSample);
                writer.Write("data"u8);
                writer.Write(0);
            }
        }
    }
}
