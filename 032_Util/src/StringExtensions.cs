/*
 * String helpers for substring matching, splitting text into word tokens with their positions,
 * parsing enums, removing parenthesised text, reading the parts of locale codes, and escaping
 * paths per platform. Both tokenizers walk the text from one space to the next with IndexOf and
 * emit TextItem records that hold the token text with its start and end offsets. The correcting
 * tokenizer also skips empty tokens and splits a trailing non-alphanumeric character into its own
 * item. The locale helpers share a private splitter that returns the part at a given index after
 * splitting on a delimiter.
 */
using System;
using Shared;
using System.Collections.Generic;
using Shared.Interfaces;

namespace Util
{
    public static partial class StringUtil
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Case-insensitive ordinal substring test. It returns false whenever either string is null
        /// or empty, including an empty search string, which IndexOf alone would report as found at
        /// 0.
        /// </summary>
        public static bool ContainsString(this string s, string other)
        {
            if (s.IsNullOrEmpty() || other.IsNullOrEmpty())
            {
                return false;
            }

            return s.IndexOf(other, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        public static string GetFirstWord(this string txt)
        {
            return StringUtil.GetStringWithMaxWords(txt, 1, true);
        }

        /// <summary>
        /// Returns the start index of every word: 0 for the first, then the index just after each
        /// space. Example: "ab cd e" gives [0, 3, 6]. A trailing space adds an index equal to the
        /// string length.
        /// </summary>
        public static List<int> FindSpaceIndexes(this string inputText)
        {
            List<int> startIndexes = new List<int>();
            if (string.IsNullOrEmpty(inputText))
            {
                return startIndexes;
            }

            bool isMoreSpaces = true;
            var lastIndex = 0;

            startIndexes.Add(0); //Add the first word

            while (isMoreSpaces)
            {
                // Searching from lastIndex + 1 moves past the space found last time; it also means
                // a space at index 0 is never recorded.
                lastIndex = inputText.IndexOf(' ', lastIndex + 1);
                if (lastIndex != -1)
                {
                    startIndexes.Add(lastIndex + 1);
                }
                else
                {
                    isMoreSpaces = false;
                    break;
                }
            }
            return startIndexes;
        }

        /// <summary>
        /// Splits on single spaces. Start is the token's first index, and End is the index of the
        /// space that follows it, or the last character for the final token. Example: "hi there"
        /// gives ("hi", 0, 2) and ("there", 3, 7). Consecutive spaces yield empty tokens. A
        /// trailing space yields a final empty token with Start equal to the length and End one
        /// less.
        /// </summary>
        public static List<TextItem> TokenizeInputText(this string text)
        {
            List<TextItem> items = new List<TextItem>();

            if (string.IsNullOrEmpty(text))
            {
                return items;
            }

            int start = 0;
            int end = 0;
            int length = text.Length;
            while (start <= length && end > -1)
            {
                // offset counts the characters left from start, so the search covers exactly the
                // rest of the text.
                int offset = length - start;
                end = text.IndexOf(" ", start, offset);
                if (end == -1)
                {
                    //Add this item
                    TextItem lastItem = new TextItem()
                    {
                        Start = start,
                        End = (length - 1),
                        Text = text.Substring(start, length - start)
                    };
                    items.Add(lastItem);
                    break;
                }
                else
                {
                    //Add this item
                    TextItem vitem = new TextItem()
                    {
                        Start = start,
                        End = end,
                        Text = text.Substring(start, end - start)
                    };
                    items.Add(vitem);
                }
                start = end + 1;
            }

            return items;
        }

        /// <summary>
        /// Like TokenizeInputText, but drops empty tokens and splits off a trailing character that
        /// is not a letter or digit as its own item. Only one character is split off, so "end?!"
        /// yields "end?" and "!". A token that is exactly "\r" stays whole.
        /// </summary>
        public static List<TextItem> TokenizeInputTextCorrection(this string text)
        {
            List<TextItem> items = new List<TextItem>();

            if (string.IsNullOrEmpty(text))
            {
                return items;
            }

            int start = 0;
            int end = 0;
            int length = text.Length;
            while (start <= length && end > -1)
            {
                int offset = length - start;
                end = text.IndexOf(" ", start, offset);
                if (end == -1)
                {
                    //Add this item
                    var rest = text.Substring(start, length - start);
                    // After a trailing space nothing is left, so no final item is added.
                    if (rest.Length <= 0)
                        break;
                    if (char.IsLetterOrDigit(rest[rest.Length - 1]) || rest == "\r")
                    {

                        TextItem lastItem = new TextItem()
                        {
                            Start = start,
                            End = (length - 1),
                            Text = rest
                        };
                        items.Add(lastItem);
                    }
                    else
                    {
                        //get separate punctuation
                        string firstPart = rest.Substring(0, rest.Length - 1);
                        string punctuation = rest.Substring(rest.Length - 1);

                        // A token made of a single punctuation character has an empty first part,
                        // so only the punctuation item is emitted.
                        if (!string.IsNullOrEmpty(firstPart))
                        {
                            TextItem lastItem1 = new TextItem()
                            {
                                Start = start,
                                End = (length - 2),
                                Text = firstPart
                            };
                            items.Add(lastItem1);
                        }
                        
                        if (string.IsNullOrEmpty(punctuation))
                        {
                            break;
                        }
                        TextItem lastItem2 = new TextItem()
                        {
                            Start = length - 1,
                            End = (length - 1),
                            Text = punctuation
                        };
                        items.Add(lastItem2);
                    }

                    break;
                }
                else
                {
                    //Add this item
                    var word = text.Substring(start, end - start);
                    // An empty word comes from consecutive spaces; it is skipped without an item,
                    // and the scan moves past the space.
                    if (word.Length == 0) {
                        start = end + 1;
                        continue;
                    }
                    if (char.IsLetterOrDigit(word[word.Length - 1]) || word == "\r")
                    {
                        TextItem vitem = new TextItem()
                        {
                            Start = start,

                            End = end,
                            Text = word
                        };
                        items.Add(vitem);
                    }
                    else
                    {
                        //get separate punctuation
                        string firstPart = word.Substring(0, word.Length - 1);
                        string punctuation = word.Substring(word.Length - 1);

                        if (!string.IsNullOrEmpty(firstPart))
                        {
                            TextItem vitem1 = new TextItem()
                            {
                                Start = start,

                                End = end - 1,
                                Text = firstPart
                            };
                            items.Add(vitem1);
                        }
                        if (!string.IsNullOrEmpty(punctuation))
                        {
                            TextItem vitem2 = new TextItem()
                            {
                                Start = end - 1,

                                End = end,
                                Text = punctuation
                            };
                            items.Add(vitem2);
                        }
                    }
                    start = end + 1;
                }
            }

            return items;
        }

        /// <summary>
        /// Parses case-insensitively. Any failure, including null input, returns default(T), the
        /// enum's zero value, so a failed parse looks the same as a real zero member. Numeric
        /// strings such as "5" parse even when no member has that value.
        /// </summary>
        public static T EnumTryParse<T>(this string value) where T : struct, IConvertible
        {
            T result;
            if (!Enum.TryParse<T>(value, true, out result))
            {
                return default(T);
            }

            return result;
        }

        // "Anna (Enhanced)" -> "Anna": a name without what its parentheses hold
        public static string RemoveParenthesesContent(this string value)
        {
            // Removes each parenthesised group together with the whitespace before it, then trims.
            // An unclosed "(" is left in place, because the pattern needs a closing ")".
            return value == null ? null : System.Text.RegularExpressions.Regex.Replace(value, @"\s*\([^)]*\)", string.Empty).Trim();
        }

        /// <summary>
        /// Returns the part before the first "-", or failing that before the first "_", or
        /// otherwise the first two characters. Examples: "en-US" gives "en", "pt_BR" gives "pt",
        /// "deu" gives "de". A one-character value with neither delimiter makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ExtractLanguageCode(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.Contains("-"))
            {
                return value.ExtractLanguageCode('-');
            }

            if (value.Contains("_"))
            {
                return value.ExtractLanguageCode('_');
            }

            return value.Substring(0, 2);
        }

        /// <summary>
        /// When the delimiter is present, returns the text before its first occurrence; when it is
        /// absent, returns the whole value.
        /// </summary>
        public static string ExtractLanguageCode(this string value, char delimitter = '-')
        {
            return value.ExtractOccurenceFromDelimitter(delimitter, 0);
        }

        /// <summary>
        /// Returns the second part, so "en-US" gives "US" and "en-US-x" also gives "US". A value
        /// without the delimiter gives an empty string, and null or empty input is returned
        /// unchanged.
        /// </summary>
        public static string ExtractCountryCode(this string value, char delimitter = '-')
        {
            try {
                return value.ExtractOccurenceFromDelimitter(delimitter, 1);
            }
            catch {
                return String.Empty;
            }
        }

        /// <summary>
        /// Puts a backslash before each space, as a POSIX shell expects, so "/My Docs" becomes
        /// "/My\ Docs". Other shell-special characters are left unchanged.
        /// </summary>
        public static string MacEscapePath(this string value)
        {
            
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace(" ", @"\ ");
        }

        /// <summary>
        /// Only MacOS changes the value. Windows, any other platform value and a null platform
        /// return the input as it is.
        /// </summary>
        public static string EscapePath(this string value, PlatForm? platForm)
        {
            
            if (string.IsNullOrEmpty(value) || platForm == null)
            {
                return value;
            }

            if (platForm != null)
            {
                switch(platForm)
                {
                    case PlatForm.Windows:
                        return value;
                    case PlatForm.MacOS:
                        return value.MacEscapePath();
                }
            }
            return value;
        }

        /// <summary>
        /// Splits on every occurrence, so occurence indexes all the parts: "a-b-c" with 1 gives
        /// "b". Without the delimiter, index 0 returns the whole value and any other index returns
        /// an empty string.
        /// </summary>
        private static string ExtractOccurenceFromDelimitter(this string value, char delimitter, int occurence = 0)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Contains(delimitter.ToString()))
            {
                string[] parts = value.Split(delimitter);
                return parts[occurence];
            }

            return occurence == 0 ? value : string.Empty;
        }
    }
}
