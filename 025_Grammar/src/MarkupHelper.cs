/*
 * Copies analysis-service annotations onto tokenized text items keyed by their start character
 * offset. Part-of-speech results set each token's POS and features and reset its constituent to
 * NonConstituent. Constituent results label the first token and then mark Start, inner and End
 * positions across multiword spans. Generic spans are handed to a caller-supplied callback.
 * Offsets with no matching item are logged as warnings and skipped, and newline items are skipped
 * as well.
 */
using System;
using System.Collections.Generic;

using Shared;

using Util;

namespace Grammar
{
  public class MarkupHelper
  {
    private readonly ILog _log;

    public MarkupHelper(ILog log)
    {
      _log = log;
    }

    internal void MarkPartOfSpeech(List<AnalysisResult> ar, Dictionary<int, IPosItem> items)
    {
      foreach (var item in ar)
      {
        if (item.Pos_analysis?.Count > 0)
        {
          foreach (var pi in item.Pos_analysis)
          {
            var start = pi.Start;
            var end = pi.End;
            if (!items.ContainsKey(start))
            {
              _log.LogWarning(GetType(), "Items are not matched in tokenized text");
              continue;
            }
            if (items[start].IsNewLine())
            {
              continue;
            }
            // set form to pos
            var itm = items[start];
            itm.Pos = StringUtil.EnumTryParse<POS>(pi.Pos);
            // Resetting the constituent here means MarkPartOfSpeech must run before
            // MarkConstituents, or it would wipe the constituent labels on every token it touches.
            itm.Constituent = Constituents.NonConstituent;
            itm.PosFeatures = pi.Pos_features;
          }
        }
      }
    }

    internal void MarkConstituents(string inputText, List<AnalysisResult> ar, Dictionary<int, IPosItem> items)
    {
      foreach (var item in ar)
      {
        if (item.Constituents?.Count > 0)
        {
          foreach (var consItem in item.Constituents)
          {
            var start = consItem.Start;
            var end = consItem.End;
            if (!items.ContainsKey(start))
            {
              _log.LogWarning(GetType(), "Items are not matched in tokenized text");
              continue;
            }
            // skip if new line
            if (items[start].IsNewLine())
            {
              continue;
            }
            items[start].Constituent = StringUtil.EnumTryParse<Constituents>(consItem.Label);
            // The span's text is cut from inputText by its offsets, so end must not be smaller
            // than start or exceed the text length. A single-word span keeps the label set on the
            // line above.
            MarkInnerConstituent(start, inputText.Substring(start, end - start), items);
          }
        }
      }
    }

    internal void MarkInnerConstituent(int start, string text, Dictionary<int, IPosItem> items)
    {
      if (string.IsNullOrEmpty(text))
      {
        return;
      }
      // multiword constituent
      var split = text.Split(' ');
      // Word offsets come from start plus spaceIndexes[index], so this relies on FindSpaceIndexes
      // returning at least one entry per word produced by Split(' ').
      var spaceIndexes = StringUtil.FindSpaceIndexes(text);
      if (split.Length > 1)
      {
        var index = 0;
        foreach (var word in split)
        {
          var currentInTextIndex = start + spaceIndexes[index];
          if (!items.ContainsKey(currentInTextIndex))
          {
            _log.LogWarning(GetType(), "Items are not matched in tokenized text");
            index++;
            continue;
          }
          // skip if new line
          if (items[currentInTextIndex].IsNewLine())
          {
            index++;
            continue;
          }
          var item = items[currentInTextIndex];
          item.Constituent = Constituents.InnerConstituent;
          // Position decides the label: a three-word span gets Start, InnerConstituent and End,
          // and a two-word span gets Start and End.
          if (index == 0)
          {
            item.Constituent = Constituents.Start;
          }
          if (index == split.Length - 1)
          {
            item.Constituent = Constituents.End;
          }
          index++;
        }
      }
    }

    // marks the spans with for example: verb=1 or HGD=1
    internal void MarkupItems<T>(List<AnalysisResult> ar, Dictionary<int, T> items, Action<int, Span> markupSpan)
      where T : IAnalysisTextItem
    {
      foreach (var item in ar)
      {
        if (item.Spans?.Count > 0)
        {
          foreach (var spanItm in item.Spans)
          {
            var startIndex = spanItm.Start;
            if (!items.ContainsKey(startIndex))
            {
              _log.LogWarning(GetType(), "Items are not matched in tokenized text");
              continue;
            }
            if (items[startIndex].IsNewLine())
            {
              continue;
            }
            // With a null callback the loop only checks offsets and logs unmatched spans.
            if (markupSpan != null)
            {
              markupSpan.Invoke(startIndex, spanItm);
            }
          }
        }
      }
    }
  }
}
