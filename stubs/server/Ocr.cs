// Stand-in for the OCR service: Debian's tesseract reads the uploaded image (PDF pages are first rendered by
// poppler-utils' pdftoppm) in the language asked for, and writes PDF, text, RTF, DOCX or the word boxes as JSON.
// The upload is answered at once with a waiting task; the work runs in the background, and the progress requests tell
// how many pages tesseract has begun and the end.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using BraraTro.Exceptions.ExceptionClasses;
using BraraTro.Exceptions.ExceptionFamilies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class Ocr
    {
        const string Docx = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        static readonly ConcurrentDictionary<Guid, (object Response, string File, string Mime)> Tasks = new ConcurrentDictionary<Guid, (object, string, string)>();
        static readonly Lazy<HashSet<string>> Installed = new Lazy<HashSet<string>>(() =>
            new HashSet<string>(Tools.Run("tesseract", "--list-langs").Split('\n').Skip(1).Select(l => l.Trim()).Where(l => l.Length > 0)));

        /// <summary>The client's OCR language names (as 033's TesseractLanguageConvert) to tesseract's.</summary>
        static readonly Dictionary<string, string> Languages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Danish", "dan" }, { "English", "eng" }, { "German", "deu" }, { "NorwegianBokmal", "nor" }, { "NorwegianNynorsk", "nor" },
            { "Dutch", "nld" }, { "DutchBelgian", "nld" }, { "Swedish", "swe" }
        };

        public static void Map(RouteGroupBuilder g)
        {
            g.MapPost("/api/ocr/v1/processToOCR/{inMime}", async (HttpContext c, string inMime, string language, string returnMimeType, string pdfExportFormat) =>
            {
                byte[] content = await Http.Base64(c);
                return Http.Json(Process(Uri.UnescapeDataString(inMime), language, returnMimeType ?? "application/pdf", pdfExportFormat ?? "", content));
            });
            g.MapGet("/api/ocr/v1/GetTaskProgress/{id}", (Guid id) =>
                Http.Json(Tasks.TryGetValue(id, out var task) ? task.Response : new { Id = id, State = "UnknownID", Progress = 0, OutputFile = (string)null, OutputMimeType = (string)null }));
            g.MapGet("/api/ocr/v1/downloadOCR/{id}", (Guid id) =>
                Tasks.TryGetValue(id, out var task) && task.File != null ? Results.File(File.ReadAllBytes(task.File), task.Mime) : throw new NotFound404("No OCR result " + id));
        }

        static object Process(string inMime, string language, string outMime, string pdfExportFormat, byte[] content)
        {
            string extension = inMime switch
            {
                "application/pdf" => ".pdf", "image/png" => ".png", "image/jpeg" => ".jpg", "image/tiff" => ".tiff",
                _ => throw new DataInvalidException("Unsupported input type " + inMime)
            };
            string output = outMime switch
            {
                "application/pdf" => "pdf", "text/plain" => "txt", "application/rtf" => "txt", Docx => "txt", "application/json" => "tsv",
                _ => throw new DataInvalidException("Unsupported output type " + outMime)
            };
            Guid id = Guid.NewGuid();
            Tasks[id] = (new { Id = id, State = "InQueue", Progress = 0, OutputFile = (string)null, OutputMimeType = outMime }, null, outMime);
            _ = Task.Run(() => Work(id, extension, output, language, outMime, pdfExportFormat, content));
            return Tasks[id].Response;
        }

        static void Work(Guid id, string extension, string output, string language, string outMime, string pdfExportFormat, byte[] content)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Files.Temp, "ocr", id.ToString("N"))).FullName;
            string file = null;
            try
            {
                string input = Path.Combine(folder, "in" + extension);
                File.WriteAllBytes(input, content);
                if (extension == ".pdf")
                {
                    Tools.Run("pdftoppm", "-r", "200", "-png", input, Path.Combine(folder, "page"));
                    File.WriteAllLines(Path.Combine(folder, "pages.txt"), Directory.GetFiles(folder, "page*.png").OrderBy(p => p, StringComparer.Ordinal));
                    input = Path.Combine(folder, "pages.txt");
                }
                var args = new List<string> { input, Path.Combine(folder, "out"), "-l", TesseractLanguage(language) };
                if (output == "pdf" && pdfExportFormat.Replace("_", "").IndexOf("textonly", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    args.AddRange(new[] { "-c", "textonly_pdf=1" });
                }
                args.Add(output);
                Tesseract(id, outMime, extension == ".pdf" ? File.ReadAllLines(input).Length : 1, args);
                file = Path.Combine(folder, "out." + output);
                string text = output == "txt" ? File.ReadAllText(file) : null;
                if (outMime == "application/rtf")
                {
                    file = Write(folder, "out.rtf", Encoding.ASCII.GetBytes(Rtf(text)));
                }
                else if (outMime == Docx)
                {
                    file = Write(folder, "out.docx", DocxOf(text));
                }
                else if (outMime == "application/json")
                {
                    file = Write(folder, "out.json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { words = Words(File.ReadAllLines(file)) })));
                }
            }
            catch (Exception)
            {
                file = null;
            }
            var response = new { Id = id, State = file == null ? "Error" : "Finished", Progress = file == null ? 0 : 100, OutputFile = file == null ? null : Path.GetFileName(file), OutputMimeType = outMime };
            Tasks[id] = (response, file, outMime);
        }

        /// <summary>Runs tesseract, which names each page on standard error as it begins it: the task's progress.</summary>
        static void Tesseract(Guid id, string outMime, int pages, List<string> args)
        {
            var info = new System.Diagnostics.ProcessStartInfo("tesseract") { RedirectStandardError = true, UseShellExecute = false };
            info.Environment["OMP_THREAD_LIMIT"] = "1";
            args.ForEach(info.ArgumentList.Add);
            using System.Diagnostics.Process p = System.Diagnostics.Process.Start(info);
            var error = new StringBuilder();
            int begun = 0;
            for (string line; (line = p.StandardError.ReadLine()) != null;)
            {
                error.AppendLine(line);
                if (line.StartsWith("Page "))
                {
                    Tasks[id] = (new { Id = id, State = "InProgress", Progress = 100 * begun++ / pages, OutputFile = (string)null, OutputMimeType = outMime }, null, outMime);
                }
            }
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new BadResponseFromThirdPartyException("tesseract failed: " + error, null);
            }
        }

        static string TesseractLanguage(string language)
        {
            string code = language != null && Languages.TryGetValue(language, out string known) ? known : "dan+eng";
            string installed = string.Join("+", code.Split('+').Where(Installed.Value.Contains));
            return installed.Length > 0 ? installed : "eng";
        }

        static string Write(string folder, string name, byte[] bytes)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>The words of tesseract's TSV with their boxes in pixels of the uploaded image.</summary>
        static List<object> Words(string[] tsv)
        {
            var words = new List<object>();
            foreach (string line in tsv.Skip(1))
            {
                string[] f = line.Split('\t');
                if (f.Length >= 12 && f[0] == "5" && f[11].Trim().Length > 0)
                {
                    int left = int.Parse(f[6]), top = int.Parse(f[7]), width = int.Parse(f[8]), height = int.Parse(f[9]);
                    words.Add(new { text = f[11].Trim(), left, top, right = left + width, bottom = top + height });
                }
            }
            return words;
        }

        static string Rtf(string text)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Helvetica;}}\f0\fs24 ");
            foreach (char ch in text.TrimEnd('\f', '\n'))
            {
                sb.Append(ch switch
                {
                    '\\' => @"\\", '{' => @"\{", '}' => @"\}", '\n' => "\\par\n", '\f' => "\\page\n",
                    _ => ch > 127 ? @"\u" + (short)ch + "?" : ch.ToString()
                });
            }
            return sb.Append('}').ToString();
        }

        static byte[] DocxOf(string text)
        {
            string paragraphs = string.Concat(text.TrimEnd('\f', '\n').Replace("\f", "\n").Split('\n')
                .Select(l => "<w:p><w:r><w:t xml:space=\"preserve\">" + SecurityElement.Escape(l) + "</w:t></w:r></w:p>"));
            var parts = new Dictionary<string, string>
            {
                { "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>" },
                { "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>" },
                { "word/document.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + paragraphs + "</w:body></w:document>" }
            };
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (var part in parts)
                {
                    using var writer = new StreamWriter(zip.CreateEntry(part.Key).Open(), new UTF8Encoding(false));
                    writer.Write(part.Value);
                }
            }
            return stream.ToArray();
        }
    }
}
