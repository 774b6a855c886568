/*
 * Implements IText as a read-only text with the caret fixed at its end. Its connection state and
 * source program are chosen by each test through the constructor.
 */
using Shared;

namespace Tests.WordPrediction
{
    /// <summary>Text of a host program with the caret at the end, as the desktop integration hands it on.</summary>
    public class CaretText : IText
    {
        readonly string _text;

        public CaretText(string text, bool connected = true, Programs program = Programs.Other)
        {
            _text = text;
            IsConnected = connected;
            Program = program;
        }

        public bool IsConnected { get; }
        public Programs Program { get; }
        public string Name => "CaretText";
        public string Language => "da-DK";
        public bool Editable => true;
        public bool HasCaret => true;
        public bool CanReadText => true;
        /// <summary>
        /// Caret equals the text length, so the text before the caret is always the whole string.
        /// </summary>
        public int Caret => _text.Length;
        public bool HasSelection => false;
        /// <summary>
        /// There is no selection or document range: both are null rather than empty ranges, and
        /// Replace always reports failure.
        /// </summary>
        public TextRange Selection => null;
        public Point SelectionCoordinates => null;
        public TextRange Document => null;
        public bool PortAvailable => true;
        public string Text(int start, int end) => _text.Substring(start, end - start);
        public bool Highlight(int start, int end) => true;
        public bool Replace(int start, int end, string text) => false;
        public bool Connected() => IsConnected;
        public Programs SourceProgram() => Program;
        public void SetFocus() { }
    }
}
