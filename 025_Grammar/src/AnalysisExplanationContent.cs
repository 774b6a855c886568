/*
 * Builds the HTML tooltip for one analysed word. A fixed template has placeholders for the element
 * id, the HTML-encoded heading and a grid of label/value rows taken from ColumnContent. An empty
 * heading produces no markup at all.
 */
using System;
using System.Collections.Generic;

namespace Grammar
{
    public class AnalysisExplanationContent
    {
        /// <summary>
        /// GetHtml fills __EXPLAINERID__, __WORD__ and __POS_EXPLANATIONS__. Only __WORD__ and the
        /// row contents are HTML-encoded.
        /// </summary>
        private string _explanationTemplate = "<div id='explainer__EXPLAINERID__' style='width:fit-content;visibility: hidden;'><div class='tooltiptext'><div class='word' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();'>__WORD__</div><div class='grid-content'>__POS_EXPLANATIONS__</div></div></div>";

        public int Id { get; set; }
        public string Heading { get; set; }
        public Dictionary<string, string> ColumnContent;

        public AnalysisExplanationContent(string heading, Dictionary<string, string> columnContent)
        {

            Heading = heading;
            ColumnContent = columnContent;
        }

        public string GetHtml(int id)
        {
            if (string.IsNullOrEmpty(Heading))
            {
                return string.Empty;
            }

            var html = _explanationTemplate.Replace("__WORD__", System.Web.HttpUtility.HtmlEncode(Heading));

            html = html.Replace("__EXPLAINERID__", id.ToString());


            var posExplanations = string.Empty;
            // Each entry with a non-empty value adds two divs: the encoded key as row-1, then the
            // encoded value as row-2. Entries with an empty value add no row.
            foreach (var cc in ColumnContent)
            {
                if (!string.IsNullOrEmpty(cc.Value))
                {
                    posExplanations = posExplanations + "<div class='row-1' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();'>" + System.Web.HttpUtility.HtmlEncode(cc.Key) + "</div>";
                    posExplanations = posExplanations + "<div class='row-2' onmouseover='StartReadTimer(this);' onmouseleave='StopReadTimer();'>" + System.Web.HttpUtility.HtmlEncode(cc.Value) + "</div>";
                }
            }

            html = html.Replace("__POS_EXPLANATIONS__", posExplanations);
            return html;
        }

    }
}
