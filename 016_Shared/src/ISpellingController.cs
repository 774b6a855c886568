/*
 * Runs a spelling check on a text in a given language and reports through events. On success the
 * event carries the checked text and its error items. Cancelling, failure and service errors each
 * have their own event.
 */
using Shared.Interfaces;
using System;
using System.Collections.Generic;

namespace Shared
{
    public interface ISpellingController
    {
        event EventHandler<(string text, List<ISpellingErrorItem> spellingErrors)> GetSpellingErrorsFinished;
        event EventHandler GetSpellingErrorsCanceled;
        event EventHandler GetSpellingErrorsFailed;
        event EventHandler<ErrorTypes> CallServiceError;

        void StartGetSpellingErrors(string text, string languageCode);
        void CancelGetSpellingErrors(object sender, CancelMode cancel);
    }
}
