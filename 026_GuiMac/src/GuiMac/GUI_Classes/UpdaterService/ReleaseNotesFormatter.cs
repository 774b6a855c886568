/*
 * Turns appcast release notes into the text shown in the update window. ExtractLanguageNotes cuts
 * out one language's section from a description split by "# xx" headers. Format renders a small
 * Markdown subset as an NSAttributedString with fixed system fonts: ## and ### headings, "-"
 * bullets and plain paragraphs. It joins wrapped source lines so each item becomes one line.
 */
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using AppKit;
using ObjCRuntime;
using System.Text;

namespace GuiMac.GUI_Classes.UpdaterService
{
    public static class ReleaseNotesFormatter
    {
        /// <summary>
        /// Returns null when either input is blank or the header is absent, which lets callers try
        /// another language. Example: "# en\nFixed crash\n# nl\nCrash opgelost" with "en" yields
        /// "Fixed crash". A section runs up to the next line starting with "# ", or to the end of
        /// the text.
        /// </summary>
        public static string ExtractLanguageNotes(string raw, string language)
        {
            if (string.IsNullOrWhiteSpace(raw) || string.IsNullOrWhiteSpace(language))
            {
                return null;
            }

            // Normalize newlines
            var normalized = raw.Replace("\r\n", "\n").Replace("\r", "\n");

            // Matches section headers like "# en", "# nl"
            var marker = "# " + language;
            var start = normalized.IndexOf(marker, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }

            // Move past the marker
            var afterMarker = start + marker.Length;

            // Skip the rest of the marker line (handles "\n" or "\n\n")
            var lineEnd = normalized.IndexOf('\n', afterMarker);
            // A header on the last line with no newline after it gives an empty string rather than
            // null, so callers do not fall back in that case.
            var contentStart = lineEnd >= 0 ? lineEnd + 1 : normalized.Length;

            // Find next "\n# " (next section header) that starts at beginning of a line
            var nextHeader = normalized.IndexOf("\n# ", contentStart, StringComparison.Ordinal);
            var contentEnd = nextHeader >= 0 ? nextHeader : normalized.Length;

            var result = normalized.Substring(contentStart, contentEnd - contentStart).Trim();
            return result;
        }

        /// <summary>
        /// Each line is classified by its trimmed start in this order: blank, ###, ##, -, then
        /// plain text. The ### test must come before ## because "###" also starts with "##". A null
        /// input is treated as empty text and renders as a single newline.
        /// </summary>
        public static NSAttributedString Format(string raw)
        {
            raw ??= "";

            var h2 = NSFont.BoldSystemFontOfSize(18);
            var h3 = NSFont.BoldSystemFontOfSize(15);
            var body = NSFont.SystemFontOfSize(13);

            // H2
            var h2Attrs = new NSMutableDictionary();
            h2Attrs.Add(NSStringAttributeKey.Font, h2);

            // H3
            var h3Attrs = new NSMutableDictionary();
            h3Attrs.Add(NSStringAttributeKey.Font, h3);

            // Normal style
            var normalAttrs = new NSMutableDictionary();
            normalAttrs.Add(NSStringAttributeKey.Font, body);

            // Bullet indent paragraph style
            var bulletParaStyle = new NSMutableParagraphStyle
            {
                FirstLineHeadIndent = 0f,
                HeadIndent = 18f,
                ParagraphSpacing = 4f
            };

            // Bullet text starts after a tab stop at 18pt
            bulletParaStyle.TabStops = new[]
            {
                new NSTextTab(NSTextTabType.Left, 18f)
            };

            // Bullet attrs
            var bulletAttrs = new NSMutableDictionary();
            bulletAttrs.Add(NSStringAttributeKey.Font, body);
            // The 18pt hanging indent and the tab stop at 18pt line up the bullet text and its
            // wrapped lines in one column after the "•\t" prefix.
            bulletAttrs.Add(NSStringAttributeKey.ParagraphStyle, bulletParaStyle);

            // H3 normal text style
            var h3NormalParaStyle = new NSMutableParagraphStyle   
            {
                ParagraphSpacing = 4f
            };

            // Copies the body font and adds 4pt paragraph spacing; used for plain paragraphs and
            // blank lines.
            var h3NormalAttrs = new NSMutableDictionary(normalAttrs);
            h3NormalAttrs.Add(NSStringAttributeKey.ParagraphStyle, h3NormalParaStyle);

            // Normalize newlines
            raw = raw.Replace("\r\n", "\n").Replace("\r", "\n");

            var lines = raw.Split('\n');
            var result = new NSMutableAttributedString();

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                // blank
                if (string.IsNullOrWhiteSpace(line))
                {
                    // Each blank source line becomes one empty line, so runs of blank lines are
                    // kept as vertical space.
                    result.Append(new NSAttributedString("\n", h3NormalAttrs));
                    continue;
                }

                // H3
                if (line.TrimStart().StartsWith("###"))
                {
                    // Only three characters are removed, so "####Title" renders as "#Title" in the
                    // H3 font.
                    var text = line.TrimStart().Substring(3).Trim();
                    result.Append(new NSAttributedString(text + "\n", h3Attrs));
                    continue;
                }

                // H2
                if (line.TrimStart().StartsWith("##"))
                {
                    var text = line.TrimStart().Substring(2).Trim();
                    result.Append(new NSAttributedString(text + "\n", h2Attrs));
                    continue;
                }

                // bullet
                if (line.TrimStart().StartsWith("-"))
                {
                    var sb = new StringBuilder();
                    // Example: "- Fixed" followed by "  the crash" becomes "•\tFixed the crash".
                    // Joining stops at a blank line, at the end of the text, or at a line
                    // beginning with # or -.
                    var first = line.TrimStart().Substring(1).Trim();
                    sb.Append(first);

                    // join continuation lines
                    while (i + 1 < lines.Length)
                    {
                        var next = lines[i + 1];
                        if (string.IsNullOrWhiteSpace(next)) 
                            break;

                        var t = next.TrimStart();

                        // if next starts a new bullet or heading, stop
                        if (t.StartsWith("#") || t.StartsWith("-")) break;

                        sb.Append(' ').Append(t.TrimEnd());
                        // Advancing i consumes the joined line so the outer loop does not render
                        // it again.
                        i++;
                    }

                    result.Append(new NSAttributedString("•\t" + sb + "\n", bulletAttrs));
                    continue;
                }

                {
                    // Plain text joins the following lines by the same rules as bullets, so a
                    // hard-wrapped paragraph renders as one line.
                    var sb = line.TrimEnd();

                    while (i + 1 < lines.Length)
                    {
                        var next = lines[i + 1];
                        if (string.IsNullOrWhiteSpace(next)) 
                            break;

                        var t = next.TrimStart();

                        // if next starts a new bullet or heading, stop
                        if (t.StartsWith("#") || t.StartsWith("-")) break;

                        sb += " " + t.TrimEnd();
                        i++;
                    }
                    result.Append(new NSAttributedString(sb + "\n", h3NormalAttrs));
                }
            }

            return result;
        }
    }
}
