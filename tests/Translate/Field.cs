/*
 * Implements IText over an in-memory string for the translation tests. The constructor sets the
 * text, caret and selection, reads return slices of the string, and Replace splices new text in
 * and leaves an empty selection right after it.
 */
using Shared;

namespace Tests.TranslateTests
{
    /// <summary>
    /// An editable text field of some program: its text, caret and selection; text put in moves the caret past it.
    /// </summary>
    class Field : IText
    {
        public Field(string text, int caret, int selectionStart = -1, int selectionEnd = -1)
        {
            Value = text;
            Caret = caret;
            // A negative selectionStart means there is no selection, so the range collapses to the
            // caret and HasSelection is false. Otherwise both given bounds are used as they are.
            Selection = selectionStart < 0 ? new TextRange(caret, caret) : new TextRange(selectionStart, selectionEnd);
        }

        public string Value { get; private set; }

        public string Name => "Field";
        public string Language => "da-DK";
        public bool Editable => true;
        public bool HasCaret => Caret >= 0;
        public bool CanReadText => true;
        public int Caret { get; private set; }
        public bool HasSelection => Selection.Length > 0;
        public TextRange Selection { get; private set; }
        public Point SelectionCoordinates => null;
        public TextRange Document => new TextRange(0, Value.Length);
        public bool PortAvailable => false;

        public string Text(int start, int end)
        {
            // The end index is exclusive, so Text(11, 15) of "Jeg har en hund" gives "hund".
            return Value.Substring(start, end - start);
        }

        public bool Highlight(int start, int end)
        {
            return true;
        }

        public bool Replace(int start, int end, string text)
        {
            // Example: Replace(11, 15, "dog") on "Jeg har en hund" gives "Jeg har en dog", with
            // Caret at 11 + 3 = 14 and an empty selection at 14.
            Value = Value.Substring(0, start) + text + Value.Substring(end);
            Caret = start + text.Length;
            Selection = new TextRange(Caret, Caret);
            return true;
        }

        public bool Connected()
        {
            return true;
        }

        public Programs SourceProgram()
        {
            return Programs.Other;
        }

        public void SetFocus()
        {
        }
    }
}
