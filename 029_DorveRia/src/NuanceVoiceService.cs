/*
 * Turns a speak request into audio and word timestamps by driving an external speech engine
 * through files. Each call derives per-request paths from the request id, deletes any leftovers at
 * those paths, writes the text to the input folder, and runs the configured executable through
 * BatchExecute. It then builds a response whose timestamps are read back from the engine's index
 * file. SpeakAsync also renames the raw .pcm output to the .wav path before responding, while
 * SpeakAudioFileAsync uses a different engine command and does no rename. A directory cleaner is
 * held statically so that Stop can reach it without an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Shared;
using Util;

namespace DorveRia
{
    public interface INuanceVoiceService
    {
        Task<NuanceSpeakResponse> SpeakAsync(NuanceSpeakRequest speakRequest);
        Task<NuanceSpeakResponse> SpeakAudioFileAsync(NuanceSpeakRequest speakRequest);
    }

    public class NuanceVoiceService : INuanceVoiceService
    {
        private readonly Shared.ILog _log;
        private readonly NuanceVoiceConfig _config;
        /// <summary>
        /// Static, so each newly constructed service replaces the cleaner that the static Stop
        /// method stops.
        /// </summary>
        private static NuanceDirectoryCleaner _nuanceDirectoryCleaner;

        public NuanceVoiceService(Shared.ILog log, IResourceManager resourceManager)
        {
            _log = log;
            _config = new NuanceVoiceConfig(resourceManager);
            _nuanceDirectoryCleaner = new NuanceDirectoryCleaner(log, _config);
        }

        public static string GetNuanceVoiceLanguage(string locale)
        {
            if (string.IsNullOrEmpty(locale))
                throw new ArgumentNullException(nameof(locale));
            // Only the length is checked. The code comes from the first two characters,
            // lowercased, so "nb-NO" gives "non" and "EN-us" gives "eng".
            if (locale.Length < 4)
                throw new ArgumentException("Locale should be in format 'da-DK'");

            switch (locale.Substring(0, 2).ToLower())
            {
                case "da":
                    return "dad";
                case "de":
                    return "ged";
                case "en":
                    return "eng";
                case "es":
                    return "spe";
                case "fr":
                    return "frf";
                case "it":
                    return "iti";
                case "nl":
                    return "dun";
                case "no":
                case "nb":
                    return "non";
                case "sv":
                    return "sws";
            }
            // Any unlisted language, such as "pl-PL", yields an empty string rather than an error.
            return string.Empty;
        }

        /// <summary>
        /// Does nothing if no service has been constructed yet.
        /// </summary>
        public static void Stop()
        {
            _nuanceDirectoryCleaner?.Stop();
        }

        public async Task<NuanceSpeakResponse> SpeakAsync(NuanceSpeakRequest speakRequest)
        {
            var request = GetNuanceReadFileSpeakRequest(speakRequest);
            // When the request reports HasSpeak, the response is built straight from the derived
            // paths with Ok, skipping cleanup and the engine. GetResponse still reads whatever
            // index file sits at that path.
            if (request.HasSpeak())
            {
                return await GetResponse(request, speakRequest, ErrorTypes.Ok);
            }
                
            // Leftover files from an earlier run with the same id are deleted first. A failed or
            // refused delete aborts with FileAccessError before anything is written.
            if (!CleanupRequest(request))
            {
                return await GetResponse(request, speakRequest, ErrorTypes.FileAccessError);
            }
                
            // Single-character text is written with a leading "-". For such text,
            // GetConvertedPosition maps every index entry to (0, 1).
            if (request.TextInFile.Length == 1)
            {
                await WriteAllTextAsync(request.TextFile, "-" + request.TextInFile);
            } else
                await WriteAllTextAsync(request.TextFile, request.TextInFile);

            // The voices path is wrapped in double quotes before being handed to the command
            // builder.
            var errorStatus = await BatchExecute.ProcessBatch(_config.NuanceFullPathExecutable, request.Command("\"" + _config.VoicesPath + "\""), _log, request.Id + ".raw-read_file-log", "");

            if (errorStatus == ErrorTypes.Ok)
            {
                // The engine's raw audio at the .pcm path is moved onto the .wav path. A missing
                // .pcm or a failed move turns success into FileAccessError.
                if (!MoveFile(request.RawAudioFile, request.AudioFile))
                {
                    errorStatus = ErrorTypes.FileAccessError;
                }
            }

            return await GetResponse(request, speakRequest, errorStatus);
        }

        public async Task<NuanceSpeakResponse> SpeakAudioFileAsync(NuanceSpeakRequest speakRequest)
        {
            var request = GetNuanceReadFileSpeakRequest(speakRequest);
            if (!CleanupRequest(request))
            {
                return await GetResponse(request, speakRequest, ErrorTypes.FileAccessError);
            }
                
            if (request.TextInFile.Length == 1)
            {
                await WriteAllTextAsync(request.TextFile, "-" + request.TextInFile);
            }
            else
            {
                await WriteAllTextAsync(request.TextFile, request.TextInFile);
            }
            // Same flow as SpeakAsync, minus the HasSpeak shortcut and the .pcm-to-.wav move. The
            // command comes from AudioFileCommand instead of Command.
            var errorStatus = await BatchExecute.ProcessBatch(_config.NuanceFullPathExecutable, request.AudioFileCommand("\"" + _config.VoicesPath + "\""), _log, request.Id + ".raw-read_file-log", "");


            return await GetResponse(request, speakRequest, errorStatus);
        }

        /// <summary>
        /// The response always carries the audio, index and text paths. SpeakInfo is filled only on
        /// Ok, with the audio path as sound link and timestamps parsed from the index file.
        /// </summary>
        private async Task<NuanceSpeakResponse> GetResponse(NuanceReadFileSpeakRequest request, NuanceSpeakRequest speakRequest, ErrorTypes error)
        {
            var speakResponse = new NuanceSpeakResponse
            {
                AudioFile = request.AudioFile,
                IndexFile = request.IndexFile,
                TextFile = request.TextFile,
                Error = error
            };
            if (error != ErrorTypes.Ok)
            {
                return speakResponse;
            }
            speakResponse.SpeakInfo = new Shared.SpeakInfo { SoundLink = speakResponse.AudioFile, SpeakTimestamps = await GetSpeakTimestampsAsync(speakResponse, speakRequest) };
            return speakResponse;
        }

        /// <summary>
        /// Maps a rate multiplier to a whole percentage clamped to 50..400. For example, 1.0 gives
        /// "100", 0.3 gives 30, which becomes "50", and 5.0 gives 500, which becomes "400".
        /// </summary>
        private string GetSpeed(float speedRate)
        {
            int newSpeed = Convert.ToInt32(speedRate * 100);
            if (newSpeed < 50)
            {
                newSpeed = 50;
            }
            else if (newSpeed > 400)
            {
                newSpeed = 400;
            }
            return newSpeed.ToString();
        }

        /// <summary>
        /// All file paths derive from the request id, so two requests with the same id share, and
        /// delete, the same files. For id "r1" the outputs are r1.wav, r1.idx and r1.pcm in the
        /// output folder.
        /// </summary>
        private NuanceReadFileSpeakRequest GetNuanceReadFileSpeakRequest(NuanceSpeakRequest speakRequest)
        {
            var request = new NuanceReadFileSpeakRequest();
            // Trailing whitespace is trimmed, so the written text and its length check use the
            // trimmed form. Timestamp conversion, by contrast, uses the untrimmed
            // speakRequest.Text.
            request.RawText = speakRequest.Text.TrimEnd();
            request.Id = speakRequest.RequestID();
            request.SpeechRate = GetSpeed(speakRequest.Speed);
            request.TextInFile = request.RawText;
            request.SaveAudioFile = HackGetAudioFileName(speakRequest.FileName);
            request.Voice = speakRequest.VoiceInfo;
            request.TextFile = Path.Combine(_config.InputFolder, request.TextFileName);
            request.AudioFile = Path.Combine(_config.OutputFolder, request.Id + ".wav");
            request.IndexFile = Path.Combine(_config.OutputFolder, request.Id + ".idx");
            request.RawAudioFile = Path.Combine(_config.OutputFolder, request.Id + ".pcm");
            request.SetSpeakType(speakRequest);
            return request;
        }

        /// <summary>
        /// Names ending in .aiff, in any case, come back lowercased with a .wav extension; other
        /// names come back unchanged. For "C:\Out\Song.AIFF" the result is "c:\out\song.wav". If
        /// that file already exists, the current second is appended instead, giving something like
        /// "c:\out\songIntoWords42.wav".
        /// </summary>
        private string HackGetAudioFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return string.Empty;
            if (!fileName.ToLower().EndsWith(".aiff")) return fileName;
            var name = fileName.ToLower();
            name = name.Substring(0, name.Length - ".aiff".Length);
            if (File.Exists(name + ".wav")) name = name + "IntoWords" + DateTime.Now.Second;
            return name + ".wav";
        }

        /// <summary>
        /// Each index line is split on commas as start, length and seconds. Start and length are
        /// treated as UTF-8 byte offsets into the request text and converted to character
        /// positions.
        /// </summary>
        private async Task<List<SpeakTimestamp>> GetSpeakTimestampsAsync(NuanceSpeakResponse speakResponse, NuanceSpeakRequest speakRequest)
        {
            var speakTimestamps = new List<SpeakTimestamp>();
            if (string.IsNullOrEmpty(speakResponse.IndexFile))
            {
                return speakTimestamps;
            }
            try
            {
                // A config switch chooses between UTF-16 (Encoding.Unicode) and UTF-8 for reading
                // the index file.
                Encoding indexFileEncoding = _config.UseUnicodeForIndexFile ? Encoding.Unicode : Encoding.UTF8;
                using (var sr = new StreamReader(speakResponse.IndexFile, indexFileEncoding))
                {
                    string line;
                    while ((line = await sr.ReadLineAsync()) != null)
                    {
                        var timestamp = new SpeakTimestamp();
                        var indexSplit = line.Split(',');
                        try
                        {
                            // Start and length are parsed with the current culture and truncated
                            // to int, while the time uses the invariant culture. IndexFileOffSet
                            // is subtracted from the start before conversion.
                            var convertedPos = GetConvertedPosition((int)float.Parse(indexSplit[0]) - speakResponse.IndexFileOffSet, (int)float.Parse(indexSplit[1]), speakRequest);
                            timestamp.Start = convertedPos.Item1;
                            timestamp.Length = convertedPos.Item2;
                            timestamp.Time = float.Parse(indexSplit[2], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch (FormatException fe)
                        {
                            // A malformed number still adds the timestamp, keeping whatever fields
                            // were set before the failure.
                            _log.LogException(GetType(), "Error in processing timestamp file: " + speakResponse.IndexFile, fe);
                        }
                        speakTimestamps.Add(timestamp);
                    }

                }

            }
            catch (FileNotFoundException)
            {
                _log.LogDebug(GetType(), "Could not find indexfile");
            }
            catch (Exception e)
            {
                // Any other error, such as a line with fewer than three fields, ends reading. The
                // timestamps collected so far are still returned.
                _log.LogDebug(GetType(), "Cound not extract indexfilecontent");
                _log.LogException(GetType(), "Cound not extract indexfilecontent", e);
            }

            return speakTimestamps;
        }

        /// <summary>
        /// Converts a UTF-8 byte range of the request text into a character range. For "æble ost",
        /// the word at bytes 6..8 becomes (5, 3), since "æ" takes two bytes.
        /// </summary>
        private (int, int) GetConvertedPosition(int position, int length, NuanceSpeakRequest speakRequest)
        {
            if (speakRequest.Text.Length == 1)
            {
                return (0, 1);
            }
            byte[] unicodeBytes = Encoding.UTF8.GetBytes(speakRequest.Text);
            try
            {
                var start = Encoding.UTF8.GetCharCount(unicodeBytes, 0, position);
                var newLength = Encoding.UTF8.GetCharCount(unicodeBytes, position, length);
                return (start, newLength);
            }
            catch (ArgumentOutOfRangeException a)
            {
                // A range that runs past the end of the byte array is logged and returned
                // unconverted.
                _log.LogException(GetType(), string.Format("position:{0} length:{1} byteLength:{2}", position, length, unicodeBytes.Length), a);
                return (position, length);
            }

        }

        /// <summary>
        /// Opens in Append mode, so a fresh file depends on CleanupRequest having deleted the old
        /// one first. The stream is exclusive while writing, and the text is written as UTF-8
        /// without a byte order mark.
        /// </summary>
        private static async Task WriteAllTextAsync(string filePath, string text)
        {
            byte[] encodedText = Encoding.UTF8.GetBytes(text);

            using (var sourceStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None, 4096, true))
            {
                await sourceStream.WriteAsync(encodedText, 0, encodedText.Length);
            }
        }

        /// <summary>
        /// Deletes in the order text, index, raw audio, final audio. It stops at the first failure,
        /// so later files may remain.
        /// </summary>
        private bool CleanupRequest(NuanceReadFileSpeakRequest request)
        {
            if (!DeleteFile(request.TextFile, _config.InputFolder))
            {
                return false;
            }
            if (!DeleteFile(request.IndexFile, _config.OutputFolder))
            {
                return false;
            }
            if (!DeleteFile(request.RawAudioFile, _config.OutputFolder))
            {
                return false;
            }
            if (!DeleteFile(request.AudioFile, _config.OutputFolder))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A path counts as allowed when it contains the required folder string anywhere. Empty
        /// inputs or a path not containing that folder return false, while an already missing file
        /// counts as success.
        /// </summary>
        private bool DeleteFile(string fullFilePath, string requiredFolder)
        {
            try
            {
                if (string.IsNullOrEmpty(fullFilePath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(requiredFolder))
                {
                    return false;
                }
                if (!fullFilePath.Contains(requiredFolder))
                {
                    return false;
                }
                if (File.Exists(fullFilePath))
                {
                    File.Delete(fullFilePath);
                }
                return true;
            }
            catch (UnauthorizedAccessException u)
            {
                _log.LogException(GetType(), "Can not access file. Can not delete file.", u);
                return false;
            }
            catch (NotSupportedException n)
            {
                _log.LogException(GetType(), "Path file is incorrect. Can not delete file.", n);
                return false;
            }
            catch (IOException i)
            {
                if (i is PathTooLongException)
                {
                    _log.LogException(GetType(), "Path to long. Can not detete file.", i);
                }
                else if (i is DirectoryNotFoundException)
                {
                    _log.LogException(GetType(), "Directory not found. Can not delete file.", i);
                }
                else
                {
                    _log.LogException(GetType(), "I/O Error. Can not delete file.", i);
                }
                return false;
            }
        }
        private bool MoveFile(string sourceFileName, string destFileName)
        {
            if (string.IsNullOrEmpty(sourceFileName) || string.IsNullOrEmpty(destFileName))
            {
                return false;
            }
            try
            {
                // The existing destination is deleted first because File.Move fails when the
                // target exists. If the source is then missing, the method returns false after
                // that deletion.
                if (File.Exists(destFileName))
                {
                    File.Delete(destFileName);
                }
                if (File.Exists(sourceFileName))
                {
                    File.Move(sourceFileName, destFileName);
                    return true;
                }
                return false;
            }
            catch (UnauthorizedAccessException u)
            {
                _log.LogException(GetType(), "Can not access file. Can not move file.", u);
                return false;
            }
            catch (NotSupportedException n)
            {
                _log.LogException(GetType(), "Destination or Sourcefile format error. Can not move file.", n);
                return false;
            }
            catch (IOException i)
            {
                if (i is PathTooLongException)
                {
                    _log.LogException(GetType(), "Path to long. Can not move file.", i);
                }
                else if (i is DirectoryNotFoundException)
                {
                    _log.LogException(GetType(), "Directory not found. Can not move file.", i);
                }
                else
                {
                    _log.LogException(GetType(), "I/O Error. Can not move file.", i);
                }
                return false;
            }
        }

    }
}
