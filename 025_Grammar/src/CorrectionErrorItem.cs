/*
 * A token in the correction view. It holds the ids of the errors that cover it and, in the same
 * order, the type of each error.
 */
using System.Collections.Generic;
using Shared;
using Shared.Interfaces;

namespace Grammar
{
    public class CorrectionErrorItem : ICorrectionErrorItem
    {
        public List<int> Errors { get; set; } = new List<int>();
        public string Text { get; set; }
        public bool HasErrors => Errors.Count > 0;
        public int ShownErrorIndex { get; set; } = -1;
        public List<GrammarErrorTypes> ErrorTypes { get; set; } = new List<GrammarErrorTypes>();
        public TextItem TextItem { get; set; }

        /// <summary>
        /// Besides answering, this sets ShownErrorIndex to the position of the first matching type
        /// in ErrorTypes, or to -1 when none matches.
        /// </summary>
        public bool HasErrorType(GrammarErrorTypes grammarErrorTypes)
        {
            foreach (var foundErrorType in ErrorTypes)
            {
                if (foundErrorType == grammarErrorTypes)
                {
                    ShownErrorIndex = ErrorTypes.IndexOf(foundErrorType);
                    return true;
                }
            }

            ShownErrorIndex = -1;
            return false;
        }
    }
}
