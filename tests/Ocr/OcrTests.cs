/*
 * Runs image-to-text conversion through OCRController over the online service, the offline service
 * and a scripted IOCRService, and waits on its Finish event each time. Settings copies the test
 * image to a temp input and picks the output format. CDORD output is read back through
 * OCRCoordinates and pdf output through the pdftotext program, and both must read "Hej verden".
 * The scripted service answers from a queue of task states, so polling, progress, errors and the
 * download can be checked exactly. The failure and cancel tests also collect every Finish event,
 * to show the controller ends only once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using IntoWordsOcrService;
using Online.Services;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.Ocr
{
    /// <summary>
    /// OCR of an image file as the program joins it (026 ViewController): an OCRController over the online service
    /// (017's OCRService against the stand-in server) or over the offline service (the helper program that the install
    /// step puts at its fixed path), with the settings the screen reader (CDORD, read as OCRCoordinates) and the file
    /// dialog (pdf) give.
    /// </summary>
    [Collection("Online server")]
    public class OcrTests
    {
        readonly OnlineServer _server;

        public OcrTests(OnlineServer server)
        {
            _server = server;
        }

        [Theory]
        [InlineData("CDORD")]
        [InlineData("pdf")]
        public async Task Online_ReadsTheImage(string format)
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            // The online chain: OCRController over OnlineOCRService over OCRService, which uses
            // the signed-in resource manager.
            var ocr = new OCRController(new OnlineOCRService(_server.Log, new OCRService(_server.Log, rm)));

            var settings = Settings(format);
            var result = await Convert(ocr, settings);

            Assert.Equal(ProcessStatus.Success, result.Status);
            // Finish hands back the very settings object the conversion started with.
            Assert.Same(settings, result.Settings);
            Assert.Equal("Hej verden", TextOf(settings));
        }

        [Theory]
        [InlineData("CDORD")]
        [InlineData("pdf")]
        public async Task Offline_ReadsTheImage(string format)
        {
            // The offline service takes no resource manager, so no sign-in is done.
            var ocr = new OCRController(new IronOcrMacOfflineService(_server.Log));

            var settings = Settings(format);
            var result = await Convert(ocr, settings);

            Assert.Equal(ProcessStatus.Success, result.Status);
            Assert.Equal("Hej verden", TextOf(settings));
        }

        [Fact]
        public async Task Offline_FailsOnceWhenTheHelperFails()
        {
            var ocr = new OCRController(new IronOcrMacOfflineService(_server.Log));
            var statuses = new List<ProcessStatus>();
            ocr.Finish += (s, e) => statuses.Add(e.Status);

            var settings = Settings("pdf");
            // A fresh GUID names a file that does not exist, so the offline helper fails on it.
            settings.InputFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // The returned status is read after the await, while the list keeps the status each
            // Finish event carried: here Error and a single Failed.
            var result = await Convert(ocr, settings);
            // Gives a late duplicate Finish event time to arrive, so it would show up in the list.
            await Task.Delay(500);

            Assert.Equal(ProcessStatus.Error, result.Status);
            Assert.Equal(new[] { ProcessStatus.Failed }, statuses);
        }

        [Fact]
        public async Task Offline_CancelFinishesOnceAsCancelled()
        {
            var service = new IronOcrMacOfflineService(_server.Log);
            var ocr = new OCRController(service);
            var statuses = new List<ProcessStatus>();
            ocr.Finish += (s, e) => statuses.Add(e.Status);

            var settings = Settings("pdf");
            var result = Convert(ocr, settings);
            // A short delay lets the conversion start before the cancel.
            await Task.Delay(50);
            ocr.CancelOCR(this, CancelMode.Cancel);

            Assert.Equal(ProcessStatus.Cancel, (await result).Status);
            // Waits for any late Finish event; the output is still the zero-length file
            // GetTempFileName made, so nothing was written to it.
            await Task.Delay(3000);
            Assert.Equal(new[] { ProcessStatus.Cancelled }, statuses);
            Assert.Equal(0, new FileInfo(settings.OutputFile).Length);
        }

        /// <summary>
        /// The online service polls while the task waits or runs, hands on its progress, and downloads the result
        /// only when it is finished; an unknown task, an error state or a failed call fails the OCR.
        /// </summary>
        [Theory]
        [InlineData(new[] { OCRState.InQueue, OCRState.InProgress, OCRState.Finished }, ErrorTypes.None, ProcessStatus.OK, new[] { 50, 100 })]
        [InlineData(new[] { OCRState.InQueue, OCRState.Error }, ErrorTypes.None, ProcessStatus.Failed, new[] { 0 })]
        [InlineData(new[] { OCRState.UnknownID }, ErrorTypes.None, ProcessStatus.Failed, new int[0])]
        [InlineData(new[] { OCRState.InProgress }, ErrorTypes.SessionDoesNotExist, ProcessStatus.Failed, new int[0])]
        public async Task Online_PollsUntilTheTaskEnds(OCRState[] states, ErrorTypes error, ProcessStatus expected, int[] progress)
        {
            // Each call to the service takes the next state. In the first row the upload answers
            // InQueue, then polls give InProgress (50) and Finished (100); the upload answer's
            // progress is not in the expected lists.
            var service = new ScriptedOcrService(states, error);
            var ocr = new OCRController(new OnlineOCRService(_server.Log, service));
            var reported = new List<int>();
            var errors = new List<ErrorTypes>();
            ocr.Progress += (s, p) => reported.Add(p);
            ocr.CallServiceError += (s, e) => errors.Add(e);

            var settings = Settings("pdf");
            var result = await Convert(ocr, settings);

            Assert.Equal(expected, result.Status);
            Assert.Equal(progress, reported);
            // Only the upload call can return an error here, so at most that one error is
            // reported.
            Assert.Equal(error == ErrorTypes.None ? new ErrorTypes[0] : new[] { error }, errors);
            Assert.Equal(expected == ProcessStatus.OK, service.Downloaded);
            // The four bytes the scripted download returns become the output file; on failure it
            // stays empty.
            Assert.Equal(expected == ProcessStatus.OK ? 4 : 0, new FileInfo(settings.OutputFile).Length);
        }

        // Cancel while the file is still uploading: the GUI asks first ("Keep"), then the answer Yes cancels; the OCR
        // ends once, as cancelled, and downloads nothing.
        [Fact]
        public async Task Online_CancelWhileUploading_EndsCancelled()
        {
            // Held open so the upload call waits until the test releases it.
            var uploaded = new TaskCompletionSource();
            var service = new ScriptedOcrService(new[] { OCRState.InQueue, OCRState.Finished }, ErrorTypes.None, uploaded.Task);
            var ocr = new OCRController(new OnlineOCRService(_server.Log, service));
            var finished = new TaskCompletionSource<OCR_DTO>(TaskCreationOptions.RunContinuationsAsynchronously);
            ocr.Finish += (s, e) => finished.TrySetResult(e);

            ocr.ConvertFile(this, Settings("pdf"));
            // Waits until the upload has started, so the cancel lands during it.
            await service.Uploading.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // Keep first and Cancel after, as the GUI does: it asks, then the answer Yes cancels.
            ocr.CancelOCR(this, CancelMode.Keep);
            ocr.CancelOCR(this, CancelMode.Cancel);
            // The upload is released only after the cancel; left alone, the queue would answer
            // InQueue, then Finished, and the result would be downloaded.
            uploaded.SetResult();

            Assert.Equal(ProcessStatus.Cancelled, (await finished.Task.WaitAsync(TimeSpan.FromSeconds(60))).Status);
            Assert.False(service.Downloaded);
        }

        OCRProcessSettings Settings(string format)
        {
            // As 026 gives them: the screen reader a captured .PNG to CDORD, the file dialog a file to pdf; both write a temp file.
            string input = Path.GetTempFileName() + ".PNG";
            // The test image comes from the server's root folder, under tests/Ocr.
            File.Copy(Path.Combine(_server.Root, "tests", "Ocr", "hej.png"), input);
            // CDORD runs in ImageReader mode with no PDF format, pdf runs in TextOCR mode with
            // TEXT_WITH_PICTURE; window scale 1 is also what TextOf passes to OCRCoordinates.
            return new OCRProcessSettings
            {
                Language = "Danish",
                InputFile = input,
                OutputFormat = format,
                OutputFile = Path.GetTempFileName(),
                Mode = format == "CDORD" ? OCRProcessingModes.ImageReader : OCRProcessingModes.TextOCR,
                PDFFormat = format == "CDORD" ? "" : "TEXT_WITH_PICTURE",
                WindowScale = 1
            };
        }

        async Task<OCR_DTO> Convert(IOCRController ocr, OCRProcessSettings settings)
        {
            // Subscribes before ConvertFile so a fast Finish is not missed;
            // RunContinuationsAsynchronously keeps the awaiting code from running inside the event
            // handler.
            var finished = new TaskCompletionSource<OCR_DTO>(TaskCreationOptions.RunContinuationsAsynchronously);
            ocr.Finish += (s, e) => finished.TrySetResult(e);
            ocr.ConvertFile(this, settings);
            return await finished.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }

        string TextOf(OCRProcessSettings settings)
        {
            if (settings.OutputFormat == "CDORD")
            {
                // CDORD output is parsed as OCR coordinates and read back as the recognised text.
                return new OCRCoordinates(_server.Log, settings.OutputFile, settings.WindowScale).OCRText;
            }
            // The pdf output must start with the PDF header; pdftotext then writes its text to
            // standard output, given as "-".
            Assert.StartsWith("%PDF", File.ReadAllText(settings.OutputFile));
            var start = new ProcessStartInfo("pdftotext") { RedirectStandardOutput = true };
            start.ArgumentList.Add(settings.OutputFile);
            start.ArgumentList.Add("-");
            using (var process = Process.Start(start))
            {
                // The whole output is read before WaitForExit, so a full pipe cannot stall the
                // child process.
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text.Trim();
            }
        }

        /// <summary>An OCR service whose task goes through the given states, one a call.</summary>
        class ScriptedOcrService : IOCRService
        {
            readonly Queue<OCRState> _states;
            readonly ErrorTypes _error;
            /// <summary>
            /// One task ID for every answer; GetTaskProgressAsync asserts that the controller polls
            /// with the ID from the upload answer.
            /// </summary>
            readonly Guid _id = Guid.NewGuid();
            readonly Task _uploaded;

            public ScriptedOcrService(OCRState[] states, ErrorTypes error, Task uploaded = null)
            {
                _states = new Queue<OCRState>(states);
                _error = error;
                _uploaded = uploaded ?? Task.CompletedTask;
            }

            public bool Downloaded { get; private set; }

            /// <summary>
            /// Set as soon as the upload call starts, so a test can act while that call is still
            /// waiting.
            /// </summary>
            public TaskCompletionSource Uploading { get; } = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            public async Task<(ErrorTypes, OCRResponse)> ProcessToOCRAsync(string language, string inputMimeType, string outputMimeType, string pdfExportFormat, byte[] content)
            {
                Uploading.TrySetResult();
                await _uploaded;
                // With an error, the response is null and no state is taken from the queue.
                return _error == ErrorTypes.None ? (_error, Next()) : (_error, (OCRResponse)null);
            }

            public Task<(ErrorTypes, OCRResponse)> GetTaskProgressAsync(Guid id)
            {
                Assert.Equal(_id, id);
                return Task.FromResult((ErrorTypes.None, Next()));
            }

            public Task<(ErrorTypes, byte[])> DownloadOCRAsync(Guid id)
            {
                Downloaded = true;
                return Task.FromResult((ErrorTypes.None, new byte[] { 37, 80, 68, 70 }));
            }

            OCRResponse Next()
            {
                var state = _states.Dequeue();
                // Progress is 50 for InProgress, 100 for Finished and 0 for any other state; a
                // call beyond the given states throws, because the queue is empty.
                return new OCRResponse { Id = _id, State = state, Progress = state == OCRState.InProgress ? 50 : state == OCRState.Finished ? 100 : 0 };
            }
        }
    }
}
