// Stand-in for the voice service (reading aloud, letter names, audio files) and the speech-to-text service.
// Speech is made by Debian's espeak-ng library (word events give the timestamps), encoded to MP3 by lame; speech to
// text is done by Debian's pocketsphinx where a model for the language is installed, else the request ends in Error.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using BraraTro.Exceptions.ExceptionClasses;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class Speech
    {
        static readonly string AudioFolder = Directory.CreateDirectory(Path.Combine(Files.Temp, "audio")).FullName;
        static readonly ConcurrentDictionary<string, object> AudioFiles = new ConcurrentDictionary<string, object>();
        static readonly ConcurrentDictionary<string, object> Recognitions = new ConcurrentDictionary<string, object>();
        const int SpeakLimit = 5000;
        const int AudioFileLimit = 100000;

        class VoiceData
        {
            public string ID { get; set; }
            public string Name { get; set; }
            public string LangCode { get; set; }
            public string Gender { get; set; }
            public string Espeak { get; set; }
        }

        static readonly List<VoiceData> Voices = Files.Read<List<VoiceData>>("voices.json") ?? new List<VoiceData>();

        public static void MapVoice(RouteGroupBuilder g, RouteGroupBuilder open)
        {
            g.MapGet("/v1/voice/getvoiceconfig", () => Http.Json(new
            {
                Limits = new { Speak = SpeakLimit, AudioFile = AudioFileLimit },
                Voices = Voices.Select(v => new { v.ID, v.Name, v.LangCode, Features = new[] { "tts", "letterName" }, Port = (int?)null, v.Gender })
            }));
            g.MapPost("/v1/voice/speak", async (HttpContext c) =>
            {
                var (file, timestamps) = Synthesize(await Http.Object(c), SpeakLimit);
                return Http.Json(new { SoundLink = "audio/" + file, SpeakTimestamps = timestamps });
            });
            g.MapPost("/v1/voice/generateaudiofile", async (HttpContext c) =>
            {
                var (file, _) = Synthesize(await Http.Object(c), AudioFileLimit);
                string id = Path.GetFileNameWithoutExtension(file);
                var status = new { ID = id, State = "Finish", Progress = 100, OutputFile = "audio/" + file };
                AudioFiles[id] = status;
                return Http.Json(status);
            });
            g.MapPost("/v1/voice/getaudiofilestatus", (string audiofileID) =>
                Http.Json(AudioFiles.TryGetValue(audiofileID ?? "", out object status) ? status : new { ID = audiofileID, State = "UnknownID", Progress = 0, OutputFile = (string)null }));
            // The media player follows the sound link without any of the client's headers.
            open.MapGet("/audio/{name}", (string name) =>
            {
                string path = Path.Combine(AudioFolder, Path.GetFileName(name));
                if (!File.Exists(path))
                {
                    throw new BraraTro.Exceptions.ExceptionFamilies.NotFound404("No such audio file: " + name);
                }
                return Results.File(path, path.EndsWith(".wav") ? "audio/wav" : "audio/mpeg", enableRangeProcessing: true);
            });
        }

        /// <summary>Speaks the request's text with the voice it names; returns the file name and the word timestamps.</summary>
        static (string, List<object>) Synthesize(JObject request, int limit)
        {
            string text = (string)request["Text"] ?? "";
            if (text.Length == 0 || text.Length > limit)
            {
                throw new DataInvalidException("Text must hold 1 to " + limit + " characters.");
            }
            VoiceData voice = Voices.FirstOrDefault(v => v.ID == (string)request["VoiceID"]) ?? throw new DataInvalidException("Unknown voice: " + request["VoiceID"]);
            double speed = request["Speed"]?.Type == JTokenType.Float || request["Speed"]?.Type == JTokenType.Integer ? (double)request["Speed"] : 1;
            speed = speed <= 0 ? 1 : speed > 10 ? speed / 1000 : speed;
            bool letterName = string.Equals((string)request["Type"], "letterName", StringComparison.OrdinalIgnoreCase);
            // Shared.AudioFormat has no converter: Mp3 = 0, Wav = 1 (a name is taken too).
            bool wav = request["Format"]?.ToString() == "1" || request["Format"]?.ToString().IndexOf("wav", StringComparison.OrdinalIgnoreCase) >= 0;

            var (samples, sampleRate, words) = Espeak.Speak(text, voice.Espeak, (int)Math.Clamp(175 * speed, 80, 450), letterName);
            string id = Guid.NewGuid().ToString("N");
            string wavPath = Path.Combine(AudioFolder, id + ".wav");
            WriteWav(wavPath, samples, sampleRate);
            string file = id + ".wav";
            if (!wav)
            {
                Tools.Run("lame", "--quiet", "-b", "64", wavPath, Path.Combine(AudioFolder, id + ".mp3"));
                File.Delete(wavPath);
                file = id + ".mp3";
            }

            var timestamps = new List<object>();
            foreach (var (position, length, ms) in words)
            {
                int start = Utf16Index(text, position);
                timestamps.Add(new { Time = (ms / 1000.0).ToString("0.000", CultureInfo.InvariantCulture), Start = start, Length = Math.Max(0, Utf16Index(text, position + length) - start) });
            }
            return (file, timestamps);
        }

        /// <summary>UTF-16 index of the code point at position <paramref name="codePoints"/>.</summary>
        static int Utf16Index(string text, int codePoints)
        {
            int i = 0;
            for (int n = 0; n < codePoints && i < text.Length; n++)
            {
                i += char.IsSurrogatePair(text, i) ? 2 : 1;
            }
            return i;
        }

        static void WriteWav(string path, byte[] pcm, int sampleRate)
        {
            using var w = new BinaryWriter(File.Create(path));
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + pcm.Length);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(sampleRate);
            w.Write(sampleRate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(pcm.Length);
            w.Write(pcm);
        }

        public static void MapSpeechToText(RouteGroupBuilder g)
        {
            g.MapPost("/v1/ProcessSpeech", async (HttpContext c) =>
            {
                string id = Guid.NewGuid().ToString();
                byte[] audio = await Http.Base64(c);
                string language = c.Request.Query["Language"];
                Recognitions[id] = new { ID = id, State = "InProgress", Output = (string)null };
                _ = Task.Run(() =>
                {
                    string output = Recognize(audio, language);
                    Recognitions[id] = new { ID = id, State = output == null ? "Error" : "Finished", Output = output };
                });
                return Http.Json(Recognitions[id]);
            });
            g.MapGet("/v1/getStatus", (string id) =>
                Http.Json(Recognitions.TryGetValue(id ?? "", out object status) ? status : new { ID = id, State = "UnknownID", Output = (string)null }));
        }

        /// <summary>The text pocketsphinx hears in the audio, or null where no model serves the language or the audio can't be read.</summary>
        static string Recognize(byte[] audio, string language)
        {
            string models = "/usr/share/pocketsphinx/model";
            string lang = (language ?? "").ToLowerInvariant().Replace('_', '-');
            string model = Directory.Exists(models)
                ? Directory.GetDirectories(models).OrderBy(d => Path.GetFileName(d) == lang ? 0 : 1)
                    .FirstOrDefault(d => Path.GetFileName(d) == lang || Path.GetFileName(d).StartsWith(Http.Lang2(lang) + "-"))
                : null;
            if (model == null)
            {
                return null;
            }
            string name = Path.GetFileName(model);
            string input = Path.Combine(AudioFolder, Guid.NewGuid().ToString("N") + ".in");
            string wav = input + ".wav";
            try
            {
                File.WriteAllBytes(input, audio);
                Tools.Run("sox", "-t", "wav", input, "-r", "16000", "-c", "1", "-b", "16", wav);
                string dict = Directory.GetFiles(model, "*.dict").FirstOrDefault();
                return Tools.Run("pocketsphinx_continuous", "-infile", wav, "-hmm", Path.Combine(model, name),
                    "-lm", Path.Combine(model, name + ".lm.bin"), "-dict", dict, "-logfn", "/dev/null").Trim().Replace('\n', ' ');
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                File.Delete(input);
                File.Delete(wav);
            }
        }
    }

    /// <summary>Debian's libespeak-ng, called directly so that its word events give the timestamps.</summary>
    static class Espeak
    {
        const string Lib = "libespeak-ng.so.1";
        const int AudioOutputSynchronous = 2, CharsUtf8 = 1, Ssml = 0x10, PositionCharacter = 1, EventWord = 1, ParameterRate = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct Event
        {
            public int Type;
            public uint UniqueIdentifier;
            public int TextPosition;
            public int Length;
            public int AudioPosition;
            public int Sample;
            public IntPtr UserData;
            public long Id;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct VoiceSpec
        {
            [MarshalAs(UnmanagedType.LPStr)] public string Name;
            [MarshalAs(UnmanagedType.LPStr)] public string Languages;
            [MarshalAs(UnmanagedType.LPStr)] public string Identifier;
            public byte Gender, Age, Variant, Spare1;
            public int Score;
            public IntPtr Spare;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SynthCallback(IntPtr wav, int numSamples, IntPtr events);

        [DllImport(Lib)] static extern int espeak_Initialize(int output, int bufLength, string path, int options);
        [DllImport(Lib)] static extern void espeak_SetSynthCallback(SynthCallback callback);
        [DllImport(Lib)] static extern int espeak_SetVoiceByProperties(ref VoiceSpec voice);
        [DllImport(Lib)] static extern int espeak_SetParameter(int parameter, int value, int relative);
        [DllImport(Lib)] static extern int espeak_Synth(byte[] text, UIntPtr size, uint position, int positionType, uint endPosition, uint flags, IntPtr uniqueIdentifier, IntPtr userData);
        [DllImport(Lib)] static extern int espeak_Synchronize();

        static readonly object Lock = new object();
        static readonly SynthCallback Callback = OnSynth;
        static int _sampleRate;
        static MemoryStream _pcm;
        static List<(int, int, int)> _words;

        static int OnSynth(IntPtr wav, int numSamples, IntPtr events)
        {
            if (wav != IntPtr.Zero && numSamples > 0)
            {
                byte[] chunk = new byte[numSamples * 2];
                Marshal.Copy(wav, chunk, 0, chunk.Length);
                _pcm.Write(chunk, 0, chunk.Length);
            }
            for (IntPtr p = events; p != IntPtr.Zero; p += Marshal.SizeOf<Event>())
            {
                Event e = Marshal.PtrToStructure<Event>(p);
                if (e.Type == 0)
                {
                    break;
                }
                if (e.Type == EventWord)
                {
                    _words.Add((e.TextPosition - 1, e.Length, e.AudioPosition));
                }
            }
            return 0;
        }

        /// <summary>16-bit mono PCM, its sample rate, and per word (code point position, length, milliseconds).</summary>
        public static (byte[], int, List<(int, int, int)>) Speak(string text, string language, int wordsPerMinute, bool letterNames)
        {
            lock (Lock)
            {
                if (_sampleRate == 0)
                {
                    _sampleRate = espeak_Initialize(AudioOutputSynchronous, 500, null, 0);
                    if (_sampleRate <= 0)
                    {
                        throw new BadResponseFromThirdPartyException("espeak-ng could not start", null);
                    }
                    espeak_SetSynthCallback(Callback);
                }
                var spec = new VoiceSpec { Languages = language };
                if (espeak_SetVoiceByProperties(ref spec) != 0)
                {
                    throw new DataInvalidException("espeak-ng has no voice for " + language);
                }
                espeak_SetParameter(ParameterRate, wordsPerMinute, 0);
                _pcm = new MemoryStream();
                _words = new List<(int, int, int)>();
                uint flags = CharsUtf8;
                string input = text;
                if (letterNames)
                {
                    input = "<speak><say-as interpret-as=\"characters\">" + System.Security.SecurityElement.Escape(text) + "</say-as></speak>";
                    flags |= Ssml;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(input + "\0");
                espeak_Synth(bytes, (UIntPtr)bytes.Length, 0, PositionCharacter, 0, flags, IntPtr.Zero, IntPtr.Zero);
                espeak_Synchronize();
                return (_pcm.ToArray(), _sampleRate, letterNames ? new List<(int, int, int)>() : _words);
            }
        }
    }

    /// <summary>Runs one of the Debian programs and returns what it printed.</summary>
    public static class Tools
    {
        public static string Run(string program, params string[] args)
        {
            var info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            // One thread each: tesseract's OpenMP threads spin for ages on a busy machine.
            info.Environment["OMP_THREAD_LIMIT"] = "1";
            foreach (string a in args)
            {
                info.ArgumentList.Add(a);
            }
            using Process p = Process.Start(info);
            Task<string> error = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new BadResponseFromThirdPartyException(program + " failed: " + error.Result, null);
            }
            return output;
        }
    }
}
