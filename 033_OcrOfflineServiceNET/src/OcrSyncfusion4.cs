/*
 * Runs offline Tesseract OCR through Syncfusion on one input file at a time and reports the
 * outcome through events. ConvertFile rejects overlapping runs, reads the file and hands the work
 * to a pool thread in OcrProcess. OcrProcess takes a PDF path, a layout-JSON path or an
 * image-to-PDF path and writes the output file. CancelOCR and the worker share three flags under
 * lockObject, and those flags decide whether Finish reports Success or Error.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading.Tasks;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.OCRProcessor;
using Shared;
using Syncfusion.Licensing;

namespace OcrOfflineServiceNET
{
  public class OcrSyncfusion4 : IOCR
  {
    private readonly ILog _log;
    /// <summary>
    /// Guards the three flags below, which ConvertFile, CancelOCR and the worker thread running
    /// OcrProcess all read and write.
    /// </summary>
    private object lockObject = new object();
    /// <summary>
    /// Denotes if an ongoing OCR process has been canceled.
    /// </summary>
    private bool cancelInProgress;
    /// <summary>
    /// True if OCR process is ongoing.
    /// </summary>
    private bool isOcrRunning;
    /// <summary>
    /// True if no further notifications, warnings or events should be provided, but the correct status for background worker should be kept if possible.
    /// </summary>
    private bool isCanceled;
    

    public event EventHandler<ProcessStatus> Finish;
    public event EventHandler<int> Progress;  // Not possible to keep track of progress
    public event EventHandler<ErrorTypes> CallServiceError;
    /// <summary>
    /// Always false, so callers should not wait for Progress events, which this class never raises.
    /// </summary>
    public bool IsProgressDeterminable
    {
      // Progress indication not possibe with this procedure
      get
      {
        return false;
      }
    }

    public OcrSyncfusion4(ILog log)
    {
      _log = log;
      SyncfusionLicenseProvider.RegisterLicense("");
    }

    /// <summary>
    /// Exceptions are caught here and reported through CallServiceError, because the caller of an
    /// async void method cannot observe them.
    /// </summary>
    public async void ConvertFile(OCRProcessSettings settings)
    {
      // A missing input or a run already in progress is reported as Error at once, and the flags
      // are left unchanged.
      if (!File.Exists(settings.inputFile) || isOcrRunning)
      {
        Finish?.Invoke(this, ProcessStatus.Error);
        return;
      }
      else
      {
        lock (lockObject)
        {
          cancelInProgress = false;
          isOcrRunning = true;
        }
      }
      try
      {
        await CallProcessAsync(settings);
        // An Ordinary cancel during the run still lets the output be written, but OcrProcess then
        // withholds Success, so the Error is reported here instead.
        if (cancelInProgress)
        {
          Finish?.Invoke(this, ProcessStatus.Error);
        }
        _log.LogDebug(GetType(), "OCR finish");
      }
      catch (Exception ex)
      {
        _log.LogException(GetType(), "Syncfusion Tesseract exception", ex);
        // Every exception, whatever its cause, is reported as InvalidImageFormat.
        CallServiceError?.Invoke(this, ErrorTypes.InvalidImageFormat);
      }
      // Flags are reset after success and failure alike. A Cancel issued while idle leaves
      // isCanceled set, so the next run skips all work in OcrProcess and raises no Finish, and
      // only this block clears the flag.
      lock (lockObject)
      {
        isCanceled = false;
        isOcrRunning = false;
        cancelInProgress = false;
      }
    }

    public Task CallProcessAsync(OCRProcessSettings settings)
    {
      // The file is read on the calling thread before Task.Run, so a read failure throws
      // synchronously and lands in ConvertFile's catch.
      var inputFileBytes = ReadBytesFromFile(settings.inputFile);
      return Task.Run(() =>
        OcrProcess(settings.language, inputFileBytes, Path.GetExtension(settings.inputFile).ToLower(), settings.outputFile, settings.OutputFormat, settings.PDFFormat)
      );
    }

    /// <summary>
    /// While idle, TryCancel clears a pending cancel, Cancel marks later results to be ignored and
    /// reports Error at once, and Ordinary does nothing. While running, Ordinary lets the run
    /// finish but turns its result into Error, TryCancel withdraws that request, and Cancel reports
    /// Error now and suppresses the later Success. Finish handlers run while lockObject is held.
    /// </summary>
    public void CancelOCR(CancelMode mode)
    {
      lock (lockObject)
      {
        if (!isOcrRunning)
        {
          // No OCR process in progress
          switch (mode)
          {
            case CancelMode.TryCancel:
              cancelInProgress = false;
              break;

            case CancelMode.Cancel:
              // Make possible to ignore future results
              isCanceled = true;
              // Always ensure process has no ongoing workers, so forward false
              Finish?.Invoke(this, ProcessStatus.Error);
              break;
          }
        }
        else
        {
          switch (mode)
          {
            case CancelMode.Ordinary:
              // An OCR process has been started, record that it should be terminated
              cancelInProgress = true;
              break;

            case CancelMode.TryCancel:
              // An OCR process has been started, wait until it has finished before terminating
              cancelInProgress = false;
              break;

            case CancelMode.Cancel:
              isCanceled = true;
              // Always ensure process has no ongoing workers, so forward false                              
              cancelInProgress = false;
              Finish?.Invoke(this, ProcessStatus.Error);
              break;
          }
        }
      }
    }

    public async Task OcrProcess(string language, byte[] inputByte, string inputFileExtention, string outputFileName, string returnMimeType, string exportFormat)
    {
      // Set by a Cancel, this skips all work and raises no Finish event.
      if (isCanceled)
        return;
      _log.LogDebug(GetType(), "Language: " + language + ", inputFileExtention: " + inputFileExtention + ", returnMimeType: " + returnMimeType);

      // Tesseract binaries and language data must sit in fixed folders under the application base
      // directory, joined with a backslash.
      var tessbinaries = AppContext.BaseDirectory + "TesseractBinaries\\";

      using (var processor = new OCRProcessor(tessbinaries))
      {
        var tessData = AppContext.BaseDirectory + "TessData\\";
        processor.Settings.TesseractVersion = TesseractVersion.Tesseract5;
        processor.Settings.Language = TesseractLanguageConvert.TesseractLanguage(language);
        processor.Settings.AutoDetectRotation = true;
        processor.Settings.PageSegment = PageSegmentMode.FullyAutomatic;
        processor.Settings.Performance = Performance.Best;

        // PDF input is processed in place, and it is saved only if PDF output is requested.
        if (inputFileExtention == ".pdf")
        {
          var pdfLDoc4 = new PdfLoadedDocument(inputByte);
          processor.PerformOCR(pdfLDoc4, tessData, true);
          await WriteOutput(pdfLDoc4, outputFileName, returnMimeType);
        }
        else if (returnMimeType == "CDORD") // Invoice OCR
        {
          // In this branch the image is decoded, enlarged and recognised, and the word boxes are
          // written as JSON instead of a PDF.
          MemoryStream ms = new MemoryStream(inputByte);
          ms.Position = 0;

          Bitmap img = (Bitmap)Image.FromStream(ms);
          // The image is enlarged by this factor before OCR, so 800x600 becomes 3200x2400, and the
          // JSON writer divides the coordinates by the same factor.
          double scaleFactor = 4.0;
          // Image.FromStream needs its stream open for as long as the image lives, so the decoded
          // bitmap is disposed here before the stream is closed.
          using (Bitmap original = img)
          {
            img = new Bitmap(original, (int)(original.Width * scaleFactor), (int)(original.Height * scaleFactor));
          }
          ms.Close();
          ms.Dispose();

          OCRLayoutResult ocrDoc;
          using (img)
          {
            processor.PerformOCR(img, tessData, out ocrDoc);
          }

          var outputJason = ocrDoc.OCRLayoutResultToJson(scaleFactor);
          await WriteStringFileAsync(outputJason, outputFileName);
        }
        else
        {
          // Image

          // Convert input to PDF. This is what is analyzed.

          PdfDocument doc0 = new PdfDocument();
          // Images are not processed directly. The picture is stretched over the full client area
          // of a new default-size page, ignoring its aspect ratio, then saved to memory and
          // reloaded.
          PdfPage newPage = doc0.Pages.Add();
          PdfGraphics graphics = newPage.Graphics;
          SizeF pdfPageSize = newPage.GetClientSize();
          PdfBitmap img0 = new PdfBitmap(new MemoryStream(inputByte));
          RectangleF pdfRectangle = new RectangleF(0, 0, pdfPageSize.Width, pdfPageSize.Height);
          graphics.DrawImage(img0, pdfRectangle);

          MemoryStream ms = new MemoryStream();
          doc0.Form.Flatten = true;
          doc0.Save(ms);
          doc0.Close(true);

          // Reloading from the saved bytes produces the PdfLoadedDocument type that PerformOCR and
          // WriteOutput accept.
          var pdfLDoc4 = new PdfLoadedDocument(ms);


          processor.PerformOCR(pdfLDoc4, tessData, out OCRLayoutResult ocrDoc);

          await WriteOutput(pdfLDoc4, outputFileName, returnMimeType);
        }
        lock (lockObject)
        {
          // Success is raised only when neither kind of cancel was recorded. Otherwise CancelOCR
          // or ConvertFile does the reporting.
          if (!isCanceled && !cancelInProgress)
          {
            Finish?.Invoke(this, ProcessStatus.Success);
          }
        }
      }
    }

    /// <summary>
    /// Only the PDF format writes a file. In every case the loaded document is closed and its
    /// resources released.
    /// </summary>
    private async Task WriteOutput(PdfLoadedDocument pdfLDoc, string outputFileName, string returnMimeType)
    {
      if (returnMimeType == "PDF")
      {
        MemoryStream outStream = new MemoryStream();
        pdfLDoc.Save(outStream);
        outStream.Position = 0;
        pdfLDoc.Close(true);

        await WriteBytesToFileAsync(outStream.ToArray(), outputFileName);
      }
      else
      {
        pdfLDoc.Close(true);
      }
    }

    private byte[] ReadBytesFromFile(string filePath)
    {
      return File.ReadAllBytes(filePath);
    }

    private async Task WriteBytesToFileAsync(byte[] bytes, string fileName)
    {
      // FileMode.Create truncates any existing file, so seeking to the end still writes from
      // offset 0 and replaces the old content.
      using (FileStream SourceStream = File.Open(fileName, FileMode.Create))
      {
        SourceStream.Seek(0, SeekOrigin.End);
        await SourceStream.WriteAsync(bytes, 0, bytes.Length);
      }
    }

    private async Task WriteStringFileAsync(string fileContent,string fileName)
    {
      // File.CreateText overwrites any existing file and writes UTF-8 text.
      using (StreamWriter SourceStream = File.CreateText(fileName))
      {
        await SourceStream.WriteAsync(fileContent);
      }
    }
  }
}
