/*
 * Turns one IGeneralTense token into display content. It copies the skip flag, the newline flag
 * and the text. For every other token it picks a FieldType and collects CSS classes from the
 * token's part of speech, constituent and tense form.
 */
using System;
using Shared;

namespace Grammar
{
    public class AnalysisWordContent : WordContent
    {
        public AnalysisWordContent(int index, IGeneralTense generalTense, bool hasExplanation) : base(index, hasExplanation)
        {
            Skip = generalTense.SkipText;
            IsNewLine = generalTense.IsNewLine();
            Text = generalTense.Text;

            // Skipped tokens and line-break tokens keep the base FieldType and get no CSS classes.
            if (Skip)
            {
                return;
            }
            if (generalTense.IsNewLine())
            {
                return;
            }
            // A tense context takes priority, so a token with both contexts becomes "tense". When
            // neither context is set, FieldType stays as the base class left it.
            if (generalTense.TenseItemContext != null)
            {
                FieldType = "tense";
            }
            else if (generalTense.PosItemContext != null)
            {
                FieldType = "general";
            }
            // Both overloads run, so one token can carry a POS class, a constituent class and a
            // tense class together.
            SetClass(generalTense.PosItemContext);
            SetClass(generalTense.TenseItemContext);

        }

        /// <summary>
        /// A null item or one marked SkipText adds nothing. Otherwise it adds the POS class and
        /// then the constituent class.
        /// </summary>
        private void SetClass(IPosItem item)
        {
            if (item == null)
            {
                return;
            }

            if (item.SkipText)
            {
                return;
            }

            AddPosCssClass(item.Pos);
            AddConstituentCssClass(item.Constituent);


        }

        /// <summary>
        /// A null item or one marked SkipText adds nothing. Otherwise it adds the class for the
        /// tense form.
        /// </summary>
        private void SetClass(ITenseItem item)
        {
            if (item == null)
            {
                return;
            }

            if (item.SkipText)
            {
                return;
            }

            AddTenseCssClass(item.TenseForm);

        }

        /// <summary>
        /// Only the seven listed POS values map to a "_highlight" class. Any other value adds no
        /// class.
        /// </summary>
        private void AddPosCssClass(POS pos)
        {
            switch (pos)
            {
                //Process Adjective
                case POS.ADJECTIVE:
                    CssClasses.Add("adjective_highlight");
                    break;
                //Process Preposition
                case POS.PREPOSITION:
                    CssClasses.Add("preposition_highlight");
                    break;
                //Process Adverb
                case POS.ADVERB:
                    CssClasses.Add("adverb_highlight");
                    break;
                //Process Noun
                case POS.NOUN:
                    CssClasses.Add("noun_highlight");
                    break;
                //Process Pronoun
                case POS.PRONOUN:
                    CssClasses.Add("pronoun_highlight");
                    break;
                //Process Verb
                case POS.VERB:
                    CssClasses.Add("verb_highlight");
                    break;
                //Process Conjunction
                case POS.CONJUNCTION:
                    CssClasses.Add("conjunction_highlight");
                    break;


            }
        }

        private void AddConstituentCssClass(Constituents constituent)
        {
            if (constituent == Constituents.Empty)
            {
                return;
            }

            // The class name is the enum member's name in lower case. Constituents.Empty is
            // excluded above, so it never becomes a class.
            CssClasses.Add(constituent.ToString().ToLower());
        }

        private void AddTenseCssClass(TenseForms tenseForm)
        {
            // Only PRESENT and PAST produce a class. Other tense forms add nothing.
            switch (tenseForm)
            {
                case TenseForms.PRESENT:
                    CssClasses.Add("present_highlight");
                    break;

                case TenseForms.PAST:
                    CssClasses.Add("past_highlight");
                    break;

            }
        }
    }
}
