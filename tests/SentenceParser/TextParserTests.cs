/*
 * Tests TextParser's iterators over sentences, words and paragraphs, forwards and backwards. It
 * also tests ReadDuringWrite, which decides after a keystroke whether to speak and what.
 * Abbreviations are static regex patterns, so each test sets them before parsing, because a
 * previous test may have changed them.
 */
using System.Collections.Generic;
using SentenceParser;
using Xunit;

namespace Tests.SentenceParserTests
{
    // Abbreviations are held by one process-wide instance: every test that depends on them lives in this class,
    // so they never run at the same time.
    public class TextParserTests
    {
        private const string Text = "Hello world. This is Dr. Smith here! Last one?";

        /// <summary>
        /// Collect drains the iterator from wherever it stands, calling Next and reading Text until
        /// Next returns false. An item already taken by an earlier Next is therefore not repeated.
        /// </summary>
        private static List<string> Collect(TextIterator iterator)
        {
            var items = new List<string>();
            while (iterator.Next())
            {
                items.Add(iterator.Text);
            }
            return items;
        }

        [Fact]
        public void Sentences_KeepAKnownAbbreviationInside_InBothDirections()
        {
            // SetAbbreviations returns how many patterns it accepted. The lowercase pattern still
            // keeps "Dr." inside its sentence, as the expected sentences show.
            Assert.Equal(1, TextParser.SetAbbreviations(new List<string> { @"dr\." }));

            Assert.Equal(new[] { "Hello world.", "This is Dr. Smith here!", "Last one?" },
                Collect(new TextParser(Text).CreateIterator(0, Element.SENTENCE, Direction.Forward)));
            // Going backwards from the text end yields the sentences last to first, each still in
            // reading order.
            Assert.Equal(new[] { "Last one?", "This is Dr. Smith here!", "Hello world." },
                Collect(new TextParser(Text).CreateIterator(Text.Length, Element.SENTENCE, Direction.Backwards)));
        }

        [Fact]
        public void Sentences_SplitAtAnUnknownAbbreviation()
        {
            TextParser.SetAbbreviations(new List<string>());

            // Without the abbreviation, "Dr." ends a sentence.
            Assert.Equal(new[] { "Hello world.", "This is Dr.", "Smith here!", "Last one?" },
                Collect(new TextParser(Text).CreateIterator(0, Element.SENTENCE, Direction.RIGHT)));
        }

        [Fact]
        public void Abbreviations_AnInvalidRegexIsDroppedAndTheRestStillApply()
        {
            var abbreviations = new List<string> { "[", @"dr\." };
            // The invalid pattern "[" is removed from the caller's own list, as the last assertion
            // checks, and "dr\." still applies.
            TextParser.SetAbbreviations(abbreviations);

            Assert.Equal(new[] { "Hello world.", "This is Dr. Smith here!", "Last one?" },
                Collect(new TextParser(Text).CreateIterator(0, Element.SENTENCE, Direction.RIGHT)));
            Assert.Equal(new[] { @"dr\." }, abbreviations);
        }

        [Fact]
        public void Words_BackwardsFromTheCaret_GiveTheWordAtTheCaretThenThoseBefore()
        {
            TextParser.SetAbbreviations(new List<string> { @"dr\." });
            // The positions are "Ask" 0–3, "Dr." 4–7 and "Smi" 8–11, and a caret at 11 sits at the
            // text end.
            const string typed = "Ask Dr. Smi";

            // The word prediction asks for the word under the caret with the two-argument form.
            var iterator = new TextParser(typed).CreateIterator(typed.Length, Element.word);
            Assert.True(iterator.Next());
            Assert.Equal(("Smi", 8, 11), (iterator.Text, iterator.From, iterator.To));
            // Collect continues after "Smi" and gives the words before it in reverse order.
            Assert.Equal(new[] { "Dr.", "Ask" }, Collect(iterator));

            // A caret inside a word still yields the whole word.
            iterator = new TextParser(typed).CreateIterator(9, Element.Word, Direction.Backwards);
            Assert.True(iterator.Next());
            Assert.Equal("Smi", iterator.Text);
        }

        [Fact]
        public void Words_Forwards_KeepWordSymbolsAndSkipSentencePunctuation()
        {
            TextParser.SetAbbreviations(new List<string>());

            // Symbols inside or around a word stay with it, as in "5$", "today's" and "(yes)". The
            // comma and the exclamation mark are dropped.
            Assert.Equal(new[] { "It", "costs", "5$", "today's", "price", "(yes)" },
                Collect(new TextParser("It costs 5$, today's price! (yes)").CreateIterator(0, Element.Word, Direction.Forward)));
        }

        [Fact]
        public void Paragraphs_SkipEmptyLinesAndSubIteratorWalksTheirWords()
        {
            TextParser.SetAbbreviations(new List<string>());
            // The two line breaks make an empty line between "Second line" and "Third".
            const string text = "First part here\nSecond line\n\nThird";

            var paragraphs = new TextParser(text).CreateIterator(0, Element.Paragraph, Direction.Forward);
            var seen = new List<string>();
            var words = new List<string>();
            while (paragraphs.Next())
            {
                seen.Add(paragraphs.Text);
                words.Add(string.Join(",", Collect(paragraphs.CreateSubIterator(Element.Word))));
            }

            // Each paragraph keeps its line break and the empty line yields nothing. The word
            // sub-iterator leaves the line breaks out.
            Assert.Equal(new[] { "First part here\n", "Second line\n", "Third" }, seen);
            Assert.Equal(new[] { "First,part,here", "Second,line", "Third" }, words);
        }

        [Theory]
        [InlineData(" ", true, false, true)]
        [InlineData(" ", false, true, false)]
        [InlineData(".", false, true, true)]
        [InlineData("\n", false, false, true)]
        [InlineData("e", true, true, false)]
        public void ReadDuringWrite_Check_TriggersOnSpaceOnlyForWordsAndAlwaysOnBarriers(string typed, bool word, bool sentence, bool expected)
        {
            // In the rows, a space triggers only with word reading on, and "." triggers with
            // sentence reading on. A line break triggers even with both off, and a letter never
            // triggers.
            Assert.Equal(expected, new ReadDuringWrite().Check(typed, new WriteStrategy(word, sentence)));
        }

        [Theory]
        [InlineData("Hello world ", " ", true, true, new[] { "world" })]
        [InlineData("Hello world ", " ", false, true, new string[0])]
        [InlineData("Hello world.", ".", true, true, new[] { "world", "Hello world" })]
        [InlineData("Hello world.", ".", false, true, new[] { "Hello world" })]
        [InlineData("Hello world. ", " ", true, true, new string[0])]
        [InlineData("Ask Dr.", ".", true, true, new string[0])]
        [InlineData("Ask Dr. ", " ", true, true, new[] { "Dr." })]
        [InlineData("well-", "-", true, false, new[] { "well" })]
        public void ReadDuringWrite_GetText_SpeaksWhatTheLastKeyCompleted(string text, string typed, bool word, bool sentence, string[] expected)
        {
            TextParser.SetAbbreviations(new List<string> { @"dr\." });

            // In the rows, a space completes the word before it, and "." completes both the word
            // and the sentence, which is spoken without its period. A space after a finished
            // sentence speaks nothing, and so does the "." that ends the abbreviation "Dr.". The
            // space after "Dr." then speaks "Dr.". A hyphen completes "well" with sentence reading
            // off.
            Assert.Equal(expected, new ReadDuringWrite().GetText(text, typed, new WriteStrategy(word, sentence)));
        }
    }
}
