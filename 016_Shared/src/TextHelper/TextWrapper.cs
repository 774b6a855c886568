namespace Shared.TextHelper
{
    /// <summary>
    /// Wraps the text (IText) of a context: the selected text, or the whole text when nothing is selected.
    /// </summary>
    public class TextWrapper
    {
        private IText _text;

        public void SetText(IText text)
        {
            _text = text;
        }

        public IText GetText()
        {
            return _text;
        }

        public bool HasText()
        {
            return !string.IsNullOrEmpty(GetSelection());
        }

        /// <summary>
        /// The selected text, or the whole text when nothing is selected; null when there is no text.
        /// </summary>
        public string GetSelection()
        {
            var range = GetRange();
            if (range == null)
            {
                return null;
            }

            return _text.Text(range.Start, range.End);
        }

        /// <summary>
        /// Inserts a text at the caret, or in place of the selected text (the whole text when nothing is selected).
        /// </summary>
        /// <param name="text">The text to insert.</param>
        /// <param name="replaceSelection">Replace the selected text instead of inserting at the caret.</param>
        public void InsertText(string text, bool replaceSelection)
        {
            if (_text == null || text == null)
            {
                return;
            }

            if (replaceSelection)
            {
                var range = GetRange();
                if (range != null)
                {
                    _text.Replace(range.Start, range.End, text);
                }
            }
            else
            {
                _text.Replace(_text.Caret, _text.Caret, text);
            }
        }

        private TextRange GetRange()
        {
            if (_text == null)
            {
                return null;
            }

            var range = _text.HasSelection ? _text.Selection : _text.Document;
            return range != null && range.Valid ? range : null;
        }
    }
}
