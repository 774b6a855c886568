/*
 * User-interface side of grammar analysis. Its events ask for an analysis to start or be cancelled
 * and ask for text. The three methods receive the outcome, and their signatures match
 * IGrammarController's AllErrorsFinished, AnalysisCancelled and AnalysisFailed events, so they can
 * be subscribed to them directly.
 */
using System;
using System.Collections.Generic;
using Shared.Interfaces;

namespace Shared
{
    public interface ICorrectionGui
    {
        event EventHandler<CancelMode> CancelAnalysis;
        event EventHandler<AnalysisProcessSettings> StartAnalysis;
        event EventHandler<SimpleReadRequest> GuiTextRequest;

        void AnalysisFinished(object sender, (AnalysisProcessSettings,
                                                (Dictionary<int, ICorrectionErrorItem>,
                                                Dictionary<int, IGrammarError>)) result);

        void AnalysisCancelled(object sender, AnalysisModes analysisMode);
        void AnalysisFailed(object sender, AnalysisModes analysisMode);
    }
}
