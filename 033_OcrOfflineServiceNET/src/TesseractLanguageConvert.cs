/*
 * Translates language display names into the Tesseract language codes set on the OCR processor.
 * Names missing from the table fall back to Danish plus English.
 */
using System.Collections.Generic;

namespace OcrOfflineServiceNET
{
  public static class TesseractLanguageConvert
  {
    /// <summary>
    /// Keys match case-sensitively. Some names share a code: both Norwegian variants map to nor,
    /// both Portuguese ones to por, and ChineseTaiwan and Chinese to chi_tra, while ChinesePRC uses
    /// chi_sim.
    /// </summary>
    private static readonly IDictionary<string, string> tesseract_languages = new Dictionary<string, string>() {
      { "Arabic", "ara" },
      { "Czech", "ces" },
      { "Danish", "dan" },
      { "English", "eng" },
      { "German", "deu" },
      { "Bulgarian", "bul" },
      { "Greek", "ell" },
      { "Spanish", "spa" },
      { "Galician", "glg" },
      { "Finnish", "fin" },
      { "Faeroese", "fao" },
      { "French", "fra" },
      { "Hebrew", "heb" },
      { "Hungarian", "hun" },
      { "Indonesian", "ind" },
      { "Italian", "ita" },
      { "Japanese", "jpn" },
      { "Korean", "kor" },
      { "NorwegianBokmal", "nor" },
      { "NorwegianNynorsk", "nor" },
      { "DutchBelgian", "nld" },
      { "Dutch", "nld" },
      { "Polish", "pol" },
      { "PortugueseBrazilian", "por" },
      { "PortugueseStandard", "por" },
      { "Romanian", "ron" },
      { "Russian", "rus" },
      { "Thai", "tha" },
      { "Turkish", "tur" },
      { "Slovak", "slk" },
      { "Swedish", "swe" },
      { "ChinesePRC", "chi_sim" },
      { "ChineseTaiwan", "chi_tra" },
      { "Chinese", "chi_tra" }
    };

    public static string TesseractLanguage(string language)
    {
      // A null name throws ArgumentNullException from the dictionary lookup.
      if (tesseract_languages.ContainsKey(language))
      {
        return tesseract_languages[language];
      }
      else
      {
        // The plus sign is Tesseract's syntax for loading several languages together, so an
        // unlisted name such as Icelandic is read with the Danish and English models.
        return "dan+eng";
      }
    }
  }
}
