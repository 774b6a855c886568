// Stand-in (macOS frameworks): Foundation.NSAttributedString and NSMutableAttributedString, text with attributes
// (font, colour, ...) over ranges of it; its drawn size is estimated from the font (the stand-in has no fonts).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;

namespace Foundation
{
    public class NSAttributedString : NSObject
    {
        internal string Text;
        internal readonly List<(NSRange Range, NSDictionary Attributes)> Runs = new List<(NSRange, NSDictionary)>();

        public NSAttributedString(string str) : this(str, (NSDictionary)null)
        {
        }

        public NSAttributedString(string str, NSDictionary attributes)
        {
            Text = str ?? string.Empty;
            if (attributes != null)
            {
                Runs.Add((new NSRange(0, Text.Length), attributes));
            }
        }

        public string Value => Text;

        public nint Length => Text.Length;

        public CGSize Size => NSFont.Measure(Text, GetAttributes(0, out _)[NSStringAttributeKey.Font] as NSFont);

        public NSDictionary GetAttributes(nint location, out NSRange effectiveRange)
        {
            var merged = new NSMutableDictionary();
            // At a location outside every run, or past the end, this stub gives no attributes and
            // the whole text as the range, while Foundation raises a range exception for an index
            // at or past the length.
            effectiveRange = new NSRange(0, Text.Length);
            foreach (var run in Runs)
            {
                if (location >= run.Range.Location && location < run.Range.Location + run.Range.Length)
                {
                    foreach (var pair in run.Attributes)
                    {
                        merged[pair.Key] = pair.Value;
                    }
                    effectiveRange = run.Range;
                }
            }
            return merged;
        }

        public override string ToString() => Text;
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() : base(string.Empty)
        {
        }

        public NSMutableAttributedString(string str) : base(str)
        {
        }

        public NSMutableAttributedString(string str, NSDictionary attributes) : base(str, attributes)
        {
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            var attributes = new NSMutableDictionary();
            attributes[attributeName] = value;
            Runs.Add((range, attributes));
        }

        public void AddAttributes(NSDictionary attributes, NSRange range)
        {
            Runs.Add((range, attributes));
        }

        public void AddAttributes(NSStringAttributes attributes, NSRange range)
        {
            AddAttributes(attributes.Dictionary, range);
        }

        public void Append(NSAttributedString attributedString)
        {
            var offset = Text.Length;
            Text += attributedString.Text;
            foreach (var run in attributedString.Runs)
            {
                Runs.Add((new NSRange(run.Range.Location + offset, run.Range.Length), run.Attributes));
            }
        }

        public void Replace(NSRange range, NSAttributedString value)
        {
            Text = Text.Remove((int)range.Location, (int)range.Length).Insert((int)range.Location, value.Text);
            var shift = value.Text.Length - range.Length;
            // Runs that overlap the replaced range are dropped whole here, while Foundation keeps
            // their parts outside it.
            var kept = Runs.Where(r => r.Range.Location + r.Range.Length <= range.Location || r.Range.Location >= range.Location + range.Length)
                .Select(r => r.Range.Location >= range.Location + range.Length ? (new NSRange(r.Range.Location + shift, r.Range.Length), r.Attributes) : r)
                .ToList();
            Runs.Clear();
            Runs.AddRange(kept);
            Runs.AddRange(value.Runs.Select(r => (new NSRange(r.Range.Location + range.Location, r.Range.Length), r.Attributes)));
        }
    }

    public class NSCharacterSet : NSObject
    {
        readonly System.Func<char, bool> _contains;

        NSCharacterSet(System.Func<char, bool> contains)
        {
            _contains = contains;
        }

        /// <summary>
        /// Only letters and decimal digits count here, while Foundation's set also holds marks and
        /// all number categories.
        /// </summary>
        public static NSCharacterSet Alphanumerics { get; } = new NSCharacterSet(char.IsLetterOrDigit);

        public bool Contains(char c) => _contains(c);
    }

    public class NSCoder : NSObject
    {
    }

    // A transformation of the drawing coordinates; the stand-in draws nothing, so it changes nothing.
    public class NSAffineTransform : NSObject
    {
        public void Translate(NFloat deltaX, NFloat deltaY)
        {
        }

        public void RotateByDegrees(NFloat angle)
        {
        }

        public void Concat()
        {
        }
    }
}
