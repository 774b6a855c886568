/*
 * Controller that runs grammar analysis. StartAnalysis and CancelAnalysis have event-handler
 * signatures, so they can be subscribed to ICorrectionGui's StartAnalysis and CancelAnalysis
 * events. The result is raised together with the settings that produced it, either as
 * general-tense items or as correction items and grammar errors, each in a dictionary keyed by
 * int.
 */
using System;
using System.Collections.Generic;
using Shared.Interfaces;

namespace Shared
{
    public interface IGrammarController
    {
        event EventHandler<(AnalysisProcessSettings, Dictionary<int, IGeneralTense>)> GenerelTenseAnalysisFinished;
        event EventHandler<(AnalysisProcessSettings, (Dictionary<int, ICorrectionErrorItem>,
                                                    Dictionary<int, IGrammarError>))> AllErrorsFinished;


        event EventHandler<AnalysisModes> AnalysisCancelled;
        event EventHandler<AnalysisModes> AnalysisFailed;

        void StartAnalysis(object sender, AnalysisProcessSettings settings);
        void CancelAnalysis(object sender, CancelMode cancelMode);
    }
}
