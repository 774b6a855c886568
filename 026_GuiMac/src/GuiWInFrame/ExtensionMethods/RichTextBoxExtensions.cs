using System.Windows.Controls;
using System.Windows.Documents;

namespace GuiWInFrame.ExtensionMethods
{
  public static class RichTextBoxExtensions
  {
    public static string GetText(this RichTextBox rtb)
    {
      return GetText(rtb.Document.ContentStart, rtb.Document.ContentEnd);
    }

    public static string GetText(TextPointer start, TextPointer end)
    {
      var range = new TextRange(start, end);

      if (range.Text.EndsWith("\n"))
        return range.Text.Substring(0, range.Text.Length - 2);
      return range.Text;
    }

    /// <summary>
    /// Gets text from first character until last character in inline.
    /// </summary>
    /// <param name="inline">Inline to get text from</param>
    /// <returns>Text in inline</returns>
    public static string GetText(this Inline inline)
    {
      return GetText(inline.ContentStart, inline.ContentEnd);
    }
  }
}
