/*
 * Checks that Translate translates from da-DK to en-GB when a text field reports a caret change,
 * and that it raises nothing while word prediction is inactive. Each test builds its own signed-in
 * Translate through NewTranslate. NewTranslate turns the first TranslationChanged or
 * TranslationError into the result of one task, which the test then awaits or inspects.
 */
using System;
using System.Threading.Tasks;
using Online.Services;
using Shared;
using Tests.Support;
using Xunit;

namespace Tests.TranslateTests
{
    /// <summary>
    /// Translation beside word prediction, as the program makes it: Translate with TranslateService, against the
    /// stand-in server, fed the caret changes of the text field being written in.
    /// </summary>
    [Collection("Online server")]
    public class TranslateTests
    {
        readonly OnlineServer _server;

        public TranslateTests(OnlineServer server)
        {
            _server = server;
        }

        async Task<(global::Translate.Translate, TaskCompletionSource<TranslateContext>)> NewTranslate(BState wordPrediction)
        {
            var rm = _server.NewResourceManager();
            await _server.SignIn(rm);
            var translate = new global::Translate.Translate(new TranslateService(_server.Log, rm), rm, null, _server.Log)
            {
                SourceLanguage = "da-DK",
                TargetLanguage = "en-GB"
            };
            // Continuations run asynchronously, so the awaiting test does not run inline on the
            // thread that raises the event. TrySet keeps only the first event and ignores later
            // ones.
            var changed = new TaskCompletionSource<TranslateContext>(TaskCreationOptions.RunContinuationsAsynchronously);
            translate.TranslationChanged += (s, e) => changed.TrySetResult(e);
            translate.TranslationError += (s, e) => changed.TrySetException(new Exception(e.ToString()));
            // The tests differ only in this word prediction state, Active or Inactive, set before
            // any caret change is sent.
            translate.ActiveProgramsChanged(this, new ActiveProgram { WordPrediction = wordPrediction });
            return (translate, changed);
        }

        static CaretChange_DTO Enter(Field field)
        {
            // Every caret change in these tests comes from an Enter key press on the given field.
            return new CaretChange_DTO(field, new KeyEvent(KeyEventType.KeyPressed, 0, KeyCode.ENTER, "\n"));
        }

        // At the caret the last word before it, in a selection its last three words.
        [Theory]
        [InlineData("Jeg har en hund", 15, -1, -1, "hund", "dog")]
        [InlineData("et stort hus og skole her", 25, 0, 21, "hus og skole", "house and school")]
        public async Task Translate_TranslatesTheWordAtTheCaretOrTheSelection(string text, int caret, int selectionStart, int selectionEnd, string source, string translation)
        {
            var (translate, changed) = await NewTranslate(BState.Active);

            // In the second row, caret 25 is the end of the text and the selection 0 to 21 covers
            // "et stort hus og skole". Of that selection, "hus og skole" is the expected source
            // text.
            translate.CaretChanged(this, Enter(new Field(text, caret, selectionStart, selectionEnd)));

            // WaitAsync fails the test with a timeout after 30 seconds if neither event arrives.
            // An error event surfaces here as the exception set in NewTranslate.
            var result = await changed.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal((source, translation), (result.SourceText, result.TranslatedText));
        }

        [Fact]
        public async Task Translate_IsIdleWhileWordPredictionIsOff()
        {
            var (translate, changed) = await NewTranslate(BState.Inactive);

            translate.CaretChanged(this, Enter(new Field("Jeg har en hund", 15)));
            translate.ContextChanged(this, new Field("hus og skole", 0, 0, 12));

            // The test waits one second and only then checks that no event came, so it shows only
            // that nothing was raised within that second.
            await Task.Delay(1000);
            Assert.False(changed.Task.IsCompleted);
        }
    }
}
