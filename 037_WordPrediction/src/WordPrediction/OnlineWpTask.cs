/*
 * Carries one queued online prediction request: the text, the context before the caret, the
 * service settings and return case, and the handlers to notify. The caret constructor sets hasCaret,
 * the caret-free one leaves Context empty, and the parameterless one only marks a stop request.
 */
using System;
using Online.Services;
using Shared;

namespace WordPrediction
{
    internal class OnlineWpTask
    {
        public readonly bool hasCaret;
        public readonly bool StopTask;
        public readonly IText Text;
        public readonly string Context;
        /// <summary>
        /// Left writable so OnlineWpQueue.EnqueueLastTask can re-run a finished request with newer
        /// settings and case.
        /// </summary>
        public SuggestionSettings suggestionSettings;
        public wpReturnCase returnCase;
        public readonly EventHandler<Prediction_DTO> PredictChange;
        public readonly EventHandler<ErrorTypes> PredictError;

        public OnlineWpTask(IText text, wpReturnCase returnCase, string context, SuggestionSettings suggestionSettings, EventHandler<Prediction_DTO> predictionChanged, EventHandler<ErrorTypes> predictionError)
        {
            Text = text;
            Context = context;
            PredictChange = predictionChanged;
            PredictError = predictionError;
            StopTask = false;
            hasCaret = true;
            this.returnCase = returnCase;
            this.suggestionSettings = suggestionSettings;
        }

        public OnlineWpTask(IText text, wpReturnCase returnCase, SuggestionSettings suggestionSettings, EventHandler<Prediction_DTO> predictionChanged, EventHandler<ErrorTypes> predictionError)
        {
            Text = text;
            Context = "";
            PredictChange = predictionChanged;
            PredictError = predictionError;
            StopTask = false;
            hasCaret = false;
            this.returnCase = returnCase;
            this.suggestionSettings = suggestionSettings;
        }

        public OnlineWpTask()
        {
            StopTask = true;
        }
    }
}
