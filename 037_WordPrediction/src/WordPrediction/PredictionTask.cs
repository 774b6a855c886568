/*
 * Carries one queued prediction request: the text, the context before the caret, the engine
 * settings and the handler to notify. The caret constructor sets hasCaret, the caret-free one
 * leaves Context empty, and the parameterless one only marks a stop request.
 */
using Online.Services;
using Shared;
using WordPrediction.Helpers;

namespace WordPrediction
{
    class PredictionTask
    {
        public readonly bool hasCaret;
        public readonly bool StopTask;
        public readonly IText Text;
        public readonly string Context;
        /// <summary>
        /// Left writable so WordPredictionQueue.EnqueueLastTask can re-run a finished task with
        /// newer settings.
        /// </summary>
        public UserPredictionSettings userPredictionSettings;
        public readonly System.EventHandler<Prediction_DTO> PredictChange;

        public PredictionTask(IText text, string context, UserPredictionSettings userPredictionSettings, System.EventHandler<Prediction_DTO> predictionChanged)
        {
            Text = text;
            Context = context;
            PredictChange = predictionChanged;
            StopTask = false;
            hasCaret = true;
            this.userPredictionSettings = userPredictionSettings;
        }

        public PredictionTask(IText text, UserPredictionSettings userPredictionSettings, System.EventHandler<Prediction_DTO> predictionChanged)
        {
            Text = text;
            Context = "";
            PredictChange = predictionChanged;
            StopTask = false;
            hasCaret = false;
            this.userPredictionSettings = userPredictionSettings;
        }

        /// <summary>
        /// Every other field stays at its default, null or false.
        /// </summary>
        public PredictionTask()
        {
            StopTask = true;
        }
    }
}
