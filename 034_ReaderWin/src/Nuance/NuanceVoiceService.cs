/*
 * Turns a speak request into files by running the external read_file.exe. It derives a request
 * whose Id is the text hash and writes the trimmed text into the input folder. It then runs the
 * program with the voices path and reads the produced index file into word timestamps. SpeakAsync
 * returns at once when the request reports it already has speech, and otherwise renames the
 * produced .raw audio to .wav. SpeakAudioFileAsync always regenerates. The directory cleaner is
 * static, so each construction replaces it and Stop acts on the latest one.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Shared;
using Util;

namespace ReaderWin.Nuance;

public class NuanceVoiceService
{
    private ILog _log;
    private readonly NuanceVoiceConfig _config;
    private static NuanceDirectoryCleaner? _nuanceDirectoryCleaner;

    public NuanceVoiceService(ILog log, IResourceManager resourceManager)
    {
        this._log = log;

        this._config = new NuanceVoiceConfig(resourceManager);
        _nuanceDirectoryCleaner = new NuanceDirectoryCleaner(log, _config);
    }

    public static void Stop()
    {
        if (_nuanceDirectoryCleaner != null)
        {
            _nuanceDirectoryCleaner.Stop();
        }
    }

    public async Task<NuanceSpeakResponse> SpeakAsync(NuanceSpeakRequest speakRequest)
    {
        var request = GetNuanceReadFileSpeakRequest(speakRequest);

        // No files are deleted or written here. Timestamps are still read from the index file at
        // this Id's path.
        if (request.HasSpeak())
            return await GetResponse(request, speakRequest, ErrorTypes.NoError);

        // If any work file cannot be deleted, the program is not run and the error comes back
        // without SpeakInfo.
        if (!this.CleanupRequest(request))
            return await GetResponse(request, speakRequest, ErrorTypes.UnexpectedErrorOccurred);

        // The text file is appended to, so it starts empty only because CleanupRequest deleted it
        // first. For example, "a" is written as "-a".
        if (request.TextInFile.Length == 1)
            //appending any dummy text to enable SpeedMark function
            await WriteAllTextAsync(request.TextFile, "-" + request.TextInFile);
        else await WriteAllTextAsync(request.TextFile, request.TextInFile);

        // A NoError run still becomes UnexpectedErrorOccurred when the .raw output cannot be moved
        // to the .wav path, which later becomes the SoundLink.
        var error = await BatchExecute.ProcessBatch(Path.Combine(this._config.NuanceProgramPath, "read_file.exe"),
            request.Command(this._config.VoicesPath), this._log, request.Id+".raw-read_file-log");

        //NOTE: add wav file if it does not exist
        if (error == ErrorTypes.NoError && !MoveFile(request.RawAudioFile, request.AudioFile))
            error = ErrorTypes.UnexpectedErrorOccurred;

        return await GetResponse(request, speakRequest, error);
    }

    /// <summary>
    /// Unlike SpeakAsync, there is no existing-speech shortcut and no .raw-to-.wav move. The
    /// command comes from AudioFileCommand, and the caller's file name reaches it through
    /// SaveAudioFile.
    /// </summary>
    public async Task<NuanceSpeakResponse> SpeakAudioFileAsync(NuanceSpeakRequest speakRequest)
    {
        var request = GetNuanceReadFileSpeakRequest(speakRequest);

        if (!CleanupRequest(request))
            return await GetResponse(request, speakRequest, ErrorTypes.UnexpectedErrorOccurred);

        if (request.TextInFile.Length == 1)
            //appending any dummy text to enable SpeedMark function
            await WriteAllTextAsync(request.TextFile, "-" + request.TextInFile);
        else
            await WriteAllTextAsync(request.TextFile, request.TextInFile);

        var error = await BatchExecute.ProcessBatch(Path.Combine(this._config.NuanceProgramPath, "read_file.exe"),
            request.AudioFileCommand(this._config.VoicesPath), this._log, request.Id+".raw-read_file-log");
        return await GetResponse(request, speakRequest, error);
    }

    /// <summary>
    /// File paths are always filled in. SpeakInfo and timestamps are added only for NoError, with
    /// SoundLink set to the .wav path.
    /// </summary>
    private async Task<NuanceSpeakResponse> GetResponse(NuanceReadFileSpeakRequest request,
        NuanceSpeakRequest speakRequest, ErrorTypes error)
    {
        var speakResponse = new NuanceSpeakResponse
        {
            AudioFile = request.AudioFile,
            IndexFile = request.IndexFile,
            TextFile = request.TextFile,
            Error = error
        };
        if (error != ErrorTypes.NoError) return speakResponse;

        speakResponse.SpeakInfo = new SpeakInfo
        {
            SoundLink = speakResponse.AudioFile,
            SpeakTimestamps = await GetSpeakTimestampsAsync(speakResponse, speakRequest)
        };

        return speakResponse;
    }

    /// <summary>
    /// Multiplies by 100, rounds to the nearest integer and clamps to 50–400. For example, 1.5
    /// gives "150", 0.3 gives 30 and then "50", and 5 gives "400". Values beyond the int range
    /// throw OverflowException before clamping.
    /// </summary>
    private string GetSpeed(float speedRate)
    {
        var speechRate = Convert.ToInt32(speedRate * 100);
        switch (speechRate)
        {
            case < 50:
                speechRate = 50;
                break;
            case > 400:
                speechRate = 400;
                break;
        }

        return speechRate.ToString();
    }

    /// <summary>
    /// Trailing whitespace is removed from both text copies. All four work files share the Id, so
    /// equal requests reuse the same paths.
    /// </summary>
    private NuanceReadFileSpeakRequest GetNuanceReadFileSpeakRequest(NuanceSpeakRequest speakRequest)
    {
        var request = new NuanceReadFileSpeakRequest
        {
            RawText = speakRequest.Text.TrimEnd(),
            Id = speakRequest.RequestID(),
            SpeechRate = GetSpeed(speakRequest.Speed),
            TextInFile = speakRequest.Text.TrimEnd(),
            SaveAudioFile = speakRequest.FileName,
            Voice = speakRequest.VoiceInfo
        };

        request.TextFile = Path.Combine(this._config.InputFolder, request.TextFileName);
        request.AudioFile = Path.Combine(this._config.OutputFolder, request.Id + ".wav");
        request.IndexFile = Path.Combine(this._config.OutputFolder, request.Id + ".idx");
        request.RawAudioFile = Path.Combine(this._config.OutputFolder, request.Id + ".raw");
        request.SetSpeakType(speakRequest);
        return request;
    }

    /// <summary>
    /// The index file is read as UTF-16 lines of "start,length,time". Start and length are parsed
    /// with the current culture and truncated, and the time is parsed with the invariant culture. A
    /// line like "12,5,0.84" gives start 12 minus the offset, length 5, and time 0.84, then a
    /// conversion to character positions. A FormatException skips one line. Any other error, such
    /// as a line with fewer than three fields, ends reading and keeps the timestamps gathered so
    /// far. A missing file yields an empty list.
    /// </summary>
    private async Task<List<SpeakTimestamp>> GetSpeakTimestampsAsync(NuanceSpeakResponse speakResponse,
        NuanceSpeakRequest speakRequest)
    {
        var speakTimestamps = new List<SpeakTimestamp>();

        if (string.IsNullOrEmpty(speakResponse.IndexFile)) return speakTimestamps;

        try
        {
            using var sr = new StreamReader(speakResponse.IndexFile, Encoding.Unicode);
            while (await sr.ReadLineAsync() is { } str)
            {
                var speakTimestamp = new SpeakTimestamp();

                var textTimestamp = str.Split(',');
                try
                {
                    (speakTimestamp.Start, speakTimestamp.Length) = this.GetConvertedPosition(
                        (int)float.Parse(textTimestamp[0]) - speakResponse.IndexFileOffSet,
                        (int)float.Parse(textTimestamp[1]), speakRequest);

                    speakTimestamp.Time = float.Parse(textTimestamp[2], CultureInfo.InvariantCulture);
                }
                catch (FormatException e)
                {
                    this._log.LogException(GetType(), "Error in processing timestamp file: " + speakResponse.IndexFile,
                        e);
                    continue;
                }

                speakTimestamps.Add(speakTimestamp);
            }
        }
        catch (FileNotFoundException)
        {
            this._log.LogDebug(GetType(), "Could not find indexfile");
        }
        catch (Exception e)
        {
            this._log.LogDebug(GetType(), "Cound not extract indexfilecontent");
            this._log.LogException(GetType(), "Cound not extract indexfilecontent", e);
        }

        return speakTimestamps;
    }

    //converts the position coming from the timestamp-file to the corresponding count in the original text
    //necessary because the timestamps apply to a list of bytes which has special rules for coding, ex. Ć = 2 bytes
    private (int newPosition, int newLength) GetConvertedPosition(int position, int length,
        NuanceSpeakRequest speakRequest)
    {
        //hack for spelling read file timstamp info is not correct when just one character is read as we need a dummy character to be added at start of string
        if (speakRequest.Text.Length == 1)
        {
            return (0, 1);
        }

        //convert the request text to a byte-array in order to convert positions
        var requestBytes = Encoding.UTF8.GetBytes(speakRequest.Text);
        try
        {
            // Counting the characters in the first position bytes gives the character index, and
            // counting the next length bytes gives the character length. Ć takes two UTF-8 bytes,
            // so byte position 2, length 1 in "Ćx" becomes character position 1, length 1.
            var newPosition = Encoding.UTF8.GetCharCount(requestBytes, 0, position);
            var newLength = Encoding.UTF8.GetCharCount(requestBytes, position, length);

            return (newPosition, newLength);
        }
        catch (ArgumentOutOfRangeException e)
        {
            // A negative start after the offset, or a range past the text's bytes, is logged and
            // the byte values are returned unchanged.
            this._log.LogException(GetType(),
                $"position:{position} length:{length} byteLength:{requestBytes.Length}", e);
            return (position, length);
        }
    }

    /// <summary>
    /// Encoding.GetBytes adds no byte-order mark, so byte offsets in the index match the UTF-8
    /// bytes of the request text. FileShare.None blocks other writers until the stream is disposed.
    /// </summary>
    private static async Task WriteAllTextAsync(string filePath, string text)
    {
        var encodedText = Encoding.UTF8.GetBytes(text);

        using var sourceStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None,
            4096, true);

        await sourceStream.WriteAsync(encodedText, 0, encodedText.Length);
    }

    /// <summary>
    /// Deletes the text, index, raw and WAV files in that order and stops at the first failure,
    /// leaving the later files in place.
    /// </summary>
    private bool CleanupRequest(NuanceReadFileSpeakRequest request)
    {
        if (!this.DeleteFile(request.TextFile, this._config.InputFolder))
            return false;

        if (!this.DeleteFile(request.IndexFile, this._config.OutputFolder))
            return false;

        if (!this.DeleteFile(request.RawAudioFile, this._config.OutputFolder))
            return false;

        if (!this.DeleteFile(request.AudioFile, this._config.OutputFolder))
            return false;

        return true;
    }

    /// <summary>
    /// Returns true when the file is absent or was deleted. It refuses empty paths, an empty
    /// folder, and any path that does not contain the folder string; this is an ordinal,
    /// case-sensitive substring test.
    /// </summary>
    private bool DeleteFile(string fullFilePath, string requiredFolder)
    {
        try
        {
            if (string.IsNullOrEmpty(fullFilePath)) return false;
            if (string.IsNullOrEmpty(requiredFolder)) return false;
            if (!fullFilePath.Contains(requiredFolder)) return false;

            if (File.Exists(fullFilePath))
            {
                File.Delete(fullFilePath);
            }

            return true;
        }
        catch (UnauthorizedAccessException e)
        {
            this._log.LogException(GetType(), "Can not access file. Can not delete file.", e);
            return false;
        }
        catch (NotSupportedException e)
        {
            this._log.LogException(GetType(), "Path file is incorrect. Can not delete file.", e);
            return false;
        }
        catch (IOException e)
        {
            switch (e)
            {
                case PathTooLongException _:
                    this._log.LogException(GetType(), "Path to long. Can not detete file.", e);
                    break;
                case DirectoryNotFoundException _:
                    this._log.LogException(GetType(), "Directory not found. Can not delete file.", e);
                    break;
                default:

                    this._log.LogException(GetType(), "I/O Error. Can not delete file.", e);
                    break;
            }

            return false;
        }
    }

    /// <summary>
    /// An existing destination is deleted first. Returns false when the source does not exist, so
    /// SpeakAsync reports an error when no .raw file was produced.
    /// </summary>
    private bool MoveFile(string sourceFileName, string destFileName)
    {
        if (string.IsNullOrEmpty(sourceFileName) || string.IsNullOrEmpty(destFileName)) return false;

        try
        {
            if (File.Exists(destFileName)) File.Delete(destFileName);

            if (File.Exists(sourceFileName))
            {
                File.Move(sourceFileName, destFileName);
                return true;
            }

            return false;
        }
        catch (UnauthorizedAccessException e)
        {
            _log.LogException(GetType(), "Can not access file. Can not move file.", e);
            return false;
        }
        catch (NotSupportedException e)
        {
            _log.LogException(GetType(), "Destination or Sourcefile format error. Can not move file.", e);
            return false;
        }
        catch (IOException e)
        {
            switch (e)
            {
                case PathTooLongException _:
                    this._log.LogException(GetType(), "Path to long. Can not move file.", e);
                    break;
                case DirectoryNotFoundException _:
                    this._log.LogException(GetType(), "Directory not found. Can not move file.", e);
                    break;
                default:
                    this._log.LogException(GetType(), "I/O Error. Can not move file.", e);
                    break;
            }

            return false;
        }
    }
}
