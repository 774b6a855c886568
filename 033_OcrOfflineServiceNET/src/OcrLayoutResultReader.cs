/*
 * Extension that flattens an OCR layout result into JSON: every word from all pages and lines
 * becomes an object with its text and bounding box, collected under one PlainText array. A null
 * result returns null instead of JSON.
 */
using Newtonsoft.Json;
using System.Linq;
using Syncfusion.OCRProcessor;

namespace OcrOfflineServiceNET
{
    public static class OcrLayoutResultReader
    {
        public static string OCRLayoutResultToJson(this OCRLayoutResult result, double scaleFactor)
        {
            if (result == null)
            {
                return null;
            }

            return JsonConvert.SerializeObject(new { 
                                                    PlainText = from page in result.Pages
                                                                from line in page.Lines
                                                                from word in line.Words
                                                                select new { Text = word.Text, Top = (int)(word.Rectangle.Top / scaleFactor), Height = (int)(word.Rectangle.Height / scaleFactor), Left = (int)(word.Rectangle.Left / scaleFactor), Width = (int)(word.Rectangle.Width / scaleFactor) }
                                                }
                                              );
        }
    }
}
