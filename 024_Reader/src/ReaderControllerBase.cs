/*
 * Reads a text context aloud. ReadText parses the selection, or the whole text, into items
 * (letters, a word, sentences or paragraphs, each with its words to highlight), publishes them
 * under _lock as one reading job, and Speak plays them in turn. The voice's EncounterSync and
 * StoppedSpeaking events highlight words and move to the next item. Each step compares the job's
 * ReaderEnvironment and current entry list by reference, so callbacks from a stopped or replaced
 * job do nothing, and EndReading tears a job down once. Separate paths speak interface texts,
 * speak keys while writing, and save speech to a file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using SentenceParser;
using Shared;
using Shared.TextHelper;

namespace Reader
{
    /// <summary>
    /// Reads texts aloud with the voice of the reader configuration: the text is split into letters, words,
    /// sentences and paragraphs, spoken one unit at a time, and the words (or the units) are highlighted as the voice
    /// reaches them, from its sync marks or its timestamps.
    /// A subclass gives the marks that its voices understand (none for voices that report timestamps).
    /// </summary>
    public class ReaderControllerBase : IReader
    {
        /// <summary>
        /// Pause (ms) between the word and the sentence spoken while writing.
        /// </summary>
        private const int SpeechPause = 300;

        private readonly ILog _log;
        /// <summary>
        /// Abbreviation lists keyed by locale. It may be null, and then SetAbbreviations never
        /// changes the parser's list.
        /// </summary>
        private readonly Dictionary<string, List<string>> _abbreviations;
        private readonly IVoiceProvider _voiceProvider;
        /// <summary>
        /// Guards the job and save-audio fields; voice and text calls are made after it is
        /// released.
        /// </summary>
        private readonly object _lock = new object();

        private ReaderConfig _readerConfig;
        /// <summary>
        /// Speed factor, 1 until ReadingSpeedChanged; it is set as the voice Rate each time a voice
        /// is prepared.
        /// </summary>
        private double _readingSpeed = 1;
        /// <summary>
        /// The last text from ContextChanged or CaretChanged; Play, InitSaveAudio and SaveAudioFile
        /// act on it.
        /// </summary>
        private IText _context;
        private bool _active = true;
        /// <summary>
        /// The voice speaking a GuiTextRequest; StopGuiTextRequest clears it and stops it.
        /// </summary>
        private IVoice _guiVoice;
        /// <summary>
        /// Voice of the save in progress, or null; FinishSaveAudio matches against it to report
        /// each save once.
        /// </summary>
        private IVoice _saveAudioVoice;
        /// <summary>
        /// True while StartSpeakingToFile is awaited; stops raised during that time are left for
        /// SaveAudio to judge.
        /// </summary>
        private bool _savingAudio;

        // The reading job: _environment is null when nothing is read. Each item holds the entries of one spoken
        // unit: first the entry that is read, then the words highlighted within it.
        private ReaderEnvironment _environment;
        /// <summary>
        /// The job's voice: the configuration's own instance, as PrepareVoice returns it.
        /// </summary>
        private IVoice _voice;
        /// <summary>
        /// Start of the read range in the whole text; ShowHighlight adds it to the iterator
        /// positions, which are relative to the content.
        /// </summary>
        private int _offset;
        /// <summary>
        /// Length of the read content, never 0 because blank content isn't read; it divides the
        /// Progress percentage.
        /// </summary>
        private int _length;
        private IEnumerator<List<ReaderEntry>> _items;
        /// <summary>
        /// The item being spoken, or null between items; it is compared by reference to match
        /// callbacks to their item.
        /// </summary>
        private List<ReaderEntry> _entries;
        /// <summary>
        /// Next word entry to highlight; it restarts at 1 because entry 0 is the unit itself.
        /// </summary>
        private int _nextEntry;
        /// <summary>
        /// Absolute end of the last highlight, or -1 if none was shown.
        /// </summary>
        private int _highlightEnd;
        private bool _paused;
        /// <summary>
        /// True while Speak awaits the voice for the current item; events in that time are only
        /// recorded, and Speak acts on them afterwards.
        /// </summary>
        private bool _inFlight;
        private bool _lastSeen;
        private bool _stopSeen;
        /// <summary>
        /// Set when a last timestamp has already advanced the item, so the stop that follows it is
        /// ignored.
        /// </summary>
        private bool _swallowStop;

        public ReaderControllerBase(ILog log, Dictionary<string, List<string>> abbreviations, IVoiceProvider voiceProvider)
        {
            _log = log;
            _abbreviations = abbreviations;
            _voiceProvider = voiceProvider;
        }

        public ReaderControllerBase(ILog log, IVoiceProvider voiceProvider) : this(log, null, voiceProvider)
        {
        }

        public event EventHandler<ReaderConfig> ReaderConfigUpdated;
        public event EventHandler ReaderNoText;
        public event EventHandler Started;
        public event EventHandler Stopped;
        public event EventHandler<bool> Enabled;
        public event EventHandler<bool> HasSelection;
        public event EventHandler<GuiMessage> PushGuiMessageToGui;
        public event EventHandler<int> Progress;
        public event EventHandler<ProcessStatus> SaveAudioFinished;
        public event EventHandler<ErrorTypes> CallServiceError;
        public event EventHandler<bool> ReaderHasTextForSavingAudio;

        /// <summary>
        /// The mark put before a word, reported back by the voice (EncounterSync) when it reaches the word.
        /// An empty mark: the voice reports timestamps instead.
        /// </summary>
        public virtual string SynchronizeMark(int id)
        {
            var voice = _readerConfig?.Voice;
            // An empty mark also tells SpokenText that the voice reports timestamps, so no marks
            // are inserted.
            return voice == null ? string.Empty : voice.SynchronizeMark(id);
        }

        /// <summary>
        /// The mark that makes the voice silent for a while (ms).
        /// </summary>
        public virtual string SilenceMark(int duration)
        {
            var voice = _readerConfig?.Voice;
            // Empty when there is no voice; CaretChanged then separates its texts with just two
            // spaces.
            return voice == null ? string.Empty : voice.SilenceMark(duration);
        }

        public virtual bool CheckConfiguration(ReaderConfig readerConfig)
        {
            // ReadText, CaretChanged and SaveAudio call this before preparing the voice; the base
            // asks only for a voice.
            return readerConfig?.Voice != null;
        }

        public void Start(IResourceManager resources, IState settings)
        {
            // QuadeRex's Core.Start joins the reader to the state, as it does every other part.
        }

        public void Close()
        {
            StopReading();
            StopGuiTextRequest(this, EventArgs.Empty);
        }

        public void ReaderConfigChanged(object sender, ReaderConfig readerConfig)
        {
            // The value is only stored: a running job keeps its config in its ReaderEnvironment,
            // and the new one applies from the next PrepareVoice.
            _readerConfig = readerConfig;
        }

        public void ReadingSpeedChanged(object sender, ReadingSpeedConfig speed)
        {
            _readingSpeed = speed.ReadingSpeed;
            var voice = _readerConfig?.Voice;
            if (voice != null)
            {
                // If the configuration hasn't changed since the job started, this is the job's
                // voice, and the new rate applies at once.
                voice.Rate = (float)_readingSpeed;
            }
        }

        public void ContextChanged(object sender, IText text)
        {
            _context = text;
            Enabled?.Invoke(this, text != null && text.CanReadText);
            HasSelection?.Invoke(this, text != null && text.HasSelection);
        }

        public void TextRequest(object sender, IText text)
        {
            ReadText(text);
        }

        public void Command(object sender, ReaderCommands command)
        {
            switch (command)
            {
                case ReaderCommands.Play:
                    // Play resumes a paused job; otherwise it starts a new reading of the current
                    // context, which first ends any running job.
                    if (!Continue())
                    {
                        ReadText(_context);
                    }
                    break;
                case ReaderCommands.Pause:
                    Pause();
                    break;
                case ReaderCommands.Stop:
                    StopReading();
                    break;
                case ReaderCommands.AudioFile:
                    // This only reports whether there is text to save; the saving itself comes
                    // through SaveAudioFile.
                    InitSaveAudio(sender, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Reads a text of the program itself (a tooltip, a word), with the profile's voice or a voice of the
        /// request's language, without highlight.
        /// </summary>
        public void GuiTextRequest(object sender, SimpleReadRequest readRequest)
        {
            if (readRequest == null || !readRequest.IsValid())
            {
                return;
            }

            // Requests in the profile language use the configured voice; others use a provider
            // voice for the locale, asked for with an empty identifier.
            var voice = readRequest.UseProfileLanguage
                ? _readerConfig?.Voice
                : _voiceProvider.GetVoiceWithIdentifier(string.Empty, readRequest.Locale);
            if (voice == null)
            {
                return;
            }

            // Ends the reading job and any earlier interface speech, so only this text is heard.
            StopReading();
            StopGuiTextRequest(sender, EventArgs.Empty);
            var highlight = new Highlight();
            highlight.SetNone();
            voice = voice.CopyVoice();
            voice.Rate = (float)_readingSpeed;
            voice.HighlightStrategy = highlight;
            _guiVoice = voice;
            // Fire and forget: Say logs any exception from the speech.
            Say(() => voice.StartSpeakingToAudioDevice(readRequest.Text));
        }

        public void StopGuiTextRequest(object sender, EventArgs eventArgs)
        {
            var voice = _guiVoice;
            _guiVoice = null;
            voice?.StopSpeaking();
        }

        /// <summary>
        /// Speaks while writing: the letter typed, and the word or sentence that the key completed.
        /// </summary>
        public void CaretChanged(object sender, CaretChange_DTO arguments)
        {
            var text = arguments?.Text;
            if (text == null)
            {
                return;
            }

            _context = text;
            HasSelection?.Invoke(this, text.HasSelection);

            // Only keyboard changes that carry typed text can speak; program and mouse changes
            // stop here.
            var typed = arguments.Source == CaretChangeSource.Keyboard ? arguments.KeyEvent?.Text : null;
            var config = _readerConfig;
            if (string.IsNullOrEmpty(typed) || !_active || !CheckConfiguration(config))
            {
                return;
            }

            var writing = config.Writing;
            var strategy = new WriteStrategy(writing.Word, writing.Sentence);
            var readDuringWrite = new ReadDuringWrite();
            // Only the first typed character is tested; a letter or digit ends any job and is
            // spoken by sound or by name.
            if (writing.Letter && char.IsLetterOrDigit(typed, 0))
            {
                StopReading();
                var voice = PrepareVoice(config);
                Say(() => SpeakLetter(voice, typed, writing.LetterMode == LetterMode.Sound));
            }
            else if ((writing.Word || writing.Sentence) && readDuringWrite.Check(typed, strategy))
            {
                // Otherwise, when ReadDuringWrite.Check accepts the key under the word or sentence
                // settings, the completed texts are spoken.
                var voice = PrepareVoice(config);
                // Only the text from the document start up to the caret is handed over, together
                // with the key.
                var texts = readDuringWrite.GetText(text.Text(text.Document.Start, text.Caret), typed, strategy);
                if (texts.Count > 0)
                {
                    StopReading();
                    // Example: texts "house" and "It is a house." are joined as "house", a space,
                    // the silence mark, a space, then the sentence.
                    var pause = " " + SilenceMark(SpeechPause) + " ";
                    Say(() => voice.StartSpeakingToAudioDevice(string.Join(pause, texts)));
                }
            }
        }

        /// <summary>
        /// Tells whether there is a text (the selection, else the whole text) to save as speech.
        /// </summary>
        public void InitSaveAudio(object sender, EventArgs eventArgs)
        {
            var text = new TextWrapper();
            text.SetText(_context);
            // Empty or null text, or no context at all, gives false.
            ReaderHasTextForSavingAudio?.Invoke(this, text.HasText());
        }

        public void SaveAudioFile(object sender, string filename)
        {
            var text = new TextWrapper();
            text.SetText(_context);
            SaveAudio(filename, text.GetSelection());
        }

        public void SaveAudioFileGeneral(object sender, (string, string) saveAudioFileData)
        {
            SaveAudio(saveAudioFileData.Item1, saveAudioFileData.Item2);
        }

        public void CancelSaveAudio(object sender, CancelMode mode)
        {
            var voice = _saveAudioVoice;
            if (mode != CancelMode.Cancel || voice == null)
            {
                return;
            }

            voice.CancelSpeak();
            // FinishSaveAudio clears _saveAudioVoice, so any result reported later for this save
            // is dropped.
            FinishSaveAudio(voice, ProcessStatus.Cancelled);
        }

        public void ResetProfile(object sender, Guid profileId)
        {
            StopReading();
        }

        public void SetReaderActive(object sender, bool active)
        {
            _active = active;
            if (!active)
            {
                StopReading();
            }
        }

        public void HandleCallServiceError(object sender, ErrorTypes error)
        {
            _log.LogWarning(GetType(), "The voice could not speak: " + error);
            CallServiceError?.Invoke(this, error);
            // The error ends the reading job even when it came from the save voice, and fails a
            // running save.
            StopReading();
            var voice = _saveAudioVoice;
            if (voice != null)
            {
                FinishSaveAudio(voice, ProcessStatus.Failed);
            }
        }

        public void GlobalMouseEvent(object sender, MouseEvent e)
        {
            // Clicks do not steer the reader: the caret changes they make come through CaretChanged.
        }

        private void ReadText(IText text)
        {
            // Any earlier job ends first, even when this call then finds nothing to read.
            StopReading();
            var config = _readerConfig;
            if (!_active || text == null)
            {
                return;
            }

            if (!CheckConfiguration(config))
            {
                _log.LogWarning(GetType(), "There is no voice to read with");
                return;
            }

            // The selection, or a text without a caret, is read whole; else from the caret, as the profile says.
            var range = text.HasSelection ? text.Selection : text.Document;
            // content holds only the range, so every parser position below is relative to
            // range.Start.
            var content = range != null && range.Valid ? text.Text(range.Start, range.End) : null;
            if (string.IsNullOrWhiteSpace(content))
            {
                ReaderNoText?.Invoke(this, EventArgs.Empty);
                return;
            }

            var voice = PrepareVoice(config);
            var element = text.HasSelection || !text.HasCaret ? Element.ALL : ReadingElement(config.Reading);
            // Example: with range.Start 100, a caret at 130 gives 30, a caret at 90 gives 0, and a
            // caret past the end gives content.Length.
            var position = element == Element.ALL ? 0 : Math.Min(Math.Max(text.Caret - range.Start, 0), content.Length);
            var parser = new TextParser(content);
            var top = parser.CreateIterator(position, element, Direction.RIGHT);
            // CreateItems is lazy: the MoveNext below builds only the first item, and NextEntries
            // builds the rest later.
            var items = top.Next() ? CreateItems(parser, top, config).GetEnumerator() : null;
            if (items == null || !items.MoveNext())
            {
                ReaderNoText?.Invoke(this, EventArgs.Empty);
                return;
            }

            // A new environment for each job; every later callback compares its reference against
            // this one.
            var environment = new ReaderEnvironment(text, config);
            // The job is published before subscribing and speaking, so the first events already
            // find it; EndReading removes the subscriptions.
            lock (_lock)
            {
                _environment = environment;
                _voice = voice;
                _offset = range.Start;
                _length = content.Length;
                _items = items;
                _highlightEnd = -1;
                _paused = false;
                _swallowStop = false;
            }

            voice.EncounterSync += Voice_EncounterSync;
            voice.StoppedSpeaking += Voice_StoppedSpeaking;
            voice.CallServiceError += HandleCallServiceError;
            Started?.Invoke(this, EventArgs.Empty);
            // Speak is async void, so it returns at its first await and carries on by itself.
            Speak(environment, items.Current);
        }

        private static Element ReadingElement(Reading reading)
        {
            // The settings are checked in order. Sentence and Paragraph both set gives SENTENCE,
            // and none set gives FORWARD.
            if (reading.Word || reading.LetterWordSent)
            {
                return Element.WORD;
            }
            if (reading.Sentence)
            {
                return Element.SENTENCE;
            }
            if (reading.Paragraph)
            {
                return Element.PARAGRAPH;
            }
            return Element.FORWARD;
        }

        /// <summary>
        /// The units to speak within the text found: sentences (paragraphs when they are highlighted), or the
        /// word; a word is first spelled letter by letter when the profile asks for it, and then its sentence read.
        /// </summary>
        private static IEnumerable<List<ReaderEntry>> CreateItems(TextParser parser, TextIterator top, ReaderConfig config)
        {
            var highlight = config.Highlight;
            // Under LetterWordSent each letter is its own item, highlighted unless highlighting is
            // None, and the word follows as one item.
            if (top.Element == Element.WORD && config.Reading.LetterWordSent)
            {
                var letters = top.CreateSubIterator(Element.LETTER);
                while (letters.Next())
                {
                    yield return new List<ReaderEntry> { new ReaderEntry(letters, true, !highlight.None) };
                }

                yield return CreateEntries(top, highlight);

                // Top is then replaced by a sentence iterator from the word's start, and the loop
                // below continues from there.
                top = parser.CreateIterator(top.From, Element.SENTENCE, Direction.RIGHT);
                if (!top.Next())
                {
                    yield break;
                }
            }

            // A word read alone is one unit; other elements are split by paragraph when paragraphs
            // are highlighted, and by sentence otherwise.
            var unit = top.Element == Element.WORD ? Element.WORD : highlight.Paragraph ? Element.PARAGRAPH : Element.SENTENCE;
            var units = top.CreateSubIterator(unit);
            while (units.Next())
            {
                yield return CreateEntries(units, highlight);
            }
        }

        /// <summary>
        /// The entries of one unit: the unit, read (and highlighted, unless words are), then its words when words
        /// are highlighted, each held by an iterator of its own.
        /// </summary>
        private static List<ReaderEntry> CreateEntries(TextIterator unit, Highlight highlight)
        {
            var entries = new List<ReaderEntry> { new ReaderEntry(unit, true, highlight.Sentence || highlight.Paragraph) };
            if (highlight.Word)
            {
                var words = unit.CreateSubIterator(Element.WORD);
                while (words.Next())
                {
                    // Next moves words along, so each entry keeps a sub-iterator fixed on its own
                    // word; a word whose sub-iterator finds nothing is skipped.
                    var word = words.CreateSubIterator(Element.WORD);
                    if (word.Next())
                    {
                        entries.Add(new ReaderEntry(word, false, true));
                    }
                }
            }
            return entries;
        }

        /// <summary>
        /// Speaks the items one after the other; a voice that ends an item while it is asked to speak it (or right
        /// after) has the next one spoken here, one that ends it later has it spoken from its event.
        /// </summary>
        private async void Speak(ReaderEnvironment environment, List<ReaderEntry> entries)
        {
            // Loops while the voice finishes each item within the await; if an item is still
            // running, entries becomes null and the event handlers take over.
            while (entries != null)
            {
                IVoice voice;
                lock (_lock)
                {
                    if (environment != _environment)
                    {
                        return;
                    }
                    voice = _voice;
                    _entries = entries;
                    _nextEntry = 1;
                    _inFlight = true;
                    _lastSeen = false;
                    _stopSeen = false;
                }

                var read = entries[0].TextIterator;
                if (entries[0].Highlight)
                {
                    ShowHighlight(environment, read);
                }
                // Integer percent of the content reached: From 250 with a length of 1000 gives 25.
                Progress?.Invoke(this, read.From * 100 / _length);

                try
                {
                    if (read.Element == Element.LETTER)
                    {
                        await SpeakLetter(voice, read.Text, environment.Config.Reading.LetterSound);
                    }
                    else
                    {
                        await voice.StartSpeakingToAudioDevice(SpokenText(entries));
                    }
                }
                catch (Exception e)
                {
                    _log.LogException(GetType(), "The voice could not read the text", e);
                    // A failed speech ends the job and stops the voice; Stopped is still raised.
                    EndReading(environment, true);
                    return;
                }

                // Voices that report timestamps say they stopped as they start speaking: the end of the item is the
                // last timestamp, or a stop once the voice has started.
                var speaking = voice.IsSpeaking;
                bool current, done, paused;
                lock (_lock)
                {
                    // current is false if a handler or a stop already moved past this item during
                    // the await.
                    current = environment == _environment && entries == _entries;
                    if (current)
                    {
                        _inFlight = false;
                    }
                    // A voice that raises its stop as it starts has _stopSeen set while IsSpeaking
                    // is true, so the item isn't done yet; a voice that finished within the call
                    // is done here.
                    done = current && (_lastSeen || (_stopSeen && !speaking));
                    paused = current && _paused;
                }

                // Only when no job runs: a new job that replaced this one may be using the same
                // voice, which is then left alone.
                if (!current && _environment == null)
                {
                    // Stopped while the voice was getting ready.
                    voice.StopSpeaking();
                }
                else if (paused)
                {
                    // A pause requested during the await is issued again now that the call has
                    // returned.
                    voice.PauseSpeaking();
                }

                // NextEntries returns null at the end of the items, which also ends the job, or
                // when another path has already advanced.
                entries = done ? NextEntries(environment, entries) : null;
            }
        }

        /// <summary>
        /// The text of the unit, with a sync mark before each highlighted word for the voices that take marks.
        /// </summary>
        private string SpokenText(List<ReaderEntry> entries)
        {
            var read = entries[0].TextIterator;
            // One entry means there are no words to highlight, and an empty mark means a timestamp
            // voice; both get the plain unit text.
            if (entries.Count == 1 || SynchronizeMark(0) == string.Empty)
            {
                return read.Text;
            }

            var text = new StringBuilder();
            var position = read.From;
            for (var i = 1; i < entries.Count; i++)
            {
                var word = entries[i].TextIterator;
                text.Append(read.Text, position - read.From, word.From - position).Append(SynchronizeMark(i));
                position = word.From;
            }
            return text.Append(read.Text, position - read.From, read.To - position).ToString();
        }

        private Task SpeakLetter(IVoice voice, string letter, bool sound)
        {
            // Letter sounds need both the request and the provider's support for this voice;
            // otherwise letter names are spoken.
            if (sound && _voiceProvider.SupportLetterSound(voice.Identifier))
            {
                return voice.StartSpeakingLetterSoundsToAudioDevice(letter);
            }
            return voice.StartSpeakingLetterNamesToAudioDevice(letter);
        }

        private void Voice_EncounterSync(object sender, EncounterSyncInfo info)
        {
            ReaderEnvironment environment;
            List<ReaderEntry> entries;
            TextIterator highlight = null;
            var done = false;
            lock (_lock)
            {
                environment = _environment;
                entries = _entries;
                // No job, or between items after NextEntries cleared _entries: the event is
                // ignored.
                if (environment == null || entries == null)
                {
                    return;
                }

                if (info.Type == SyncInfo.SyncMark)
                {
                    // A mark, or a word reached: the next word.
                    if (_nextEntry < entries.Count)
                    {
                        // Marks are taken in order, because which mark arrived isn't read; marks
                        // past the last word are ignored.
                        highlight = entries[_nextEntry++].TextIterator;
                    }
                }
                else if (info.Last)
                {
                    // If Speak is still awaiting, it learns of the end through _lastSeen;
                    // otherwise this handler advances and ignores the following stop.
                    done = !_inFlight;
                    _lastSeen = _inFlight;
                    _swallowStop = done;
                }
                else
                {
                    // A timestamp, relative to the unit: the word it covers.
                    var start = entries[0].TextIterator.From + info.Start;
                    for (var i = 1; i < entries.Count; i++)
                    {
                        var word = entries[i].TextIterator;
                        if (word.From < start + Math.Max(info.Length, 1) && word.To > start)
                        {
                            highlight = word;
                            _nextEntry = i + 1;
                            break;
                        }
                    }
                }
            }

            if (highlight != null)
            {
                ShowHighlight(environment, highlight);
            }
            if (done)
            {
                SpeakNext(environment, entries);
            }
        }

        private void Voice_StoppedSpeaking()
        {
            ReaderEnvironment environment;
            List<ReaderEntry> entries;
            lock (_lock)
            {
                environment = _environment;
                entries = _entries;
                if (environment == null || entries == null)
                {
                    return;
                }
                if (_swallowStop)
                {
                    // The stop that follows the last timestamp.
                    _swallowStop = false;
                    return;
                }
                // During the await the stop is only recorded, and Speak uses IsSpeaking to decide
                // whether it ended the item.
                if (_inFlight)
                {
                    _stopSeen = true;
                    return;
                }
            }
            SpeakNext(environment, entries);
        }

        private void SpeakNext(ReaderEnvironment environment, List<ReaderEntry> finished)
        {
            var entries = NextEntries(environment, finished);
            if (entries != null)
            {
                Speak(environment, entries);
            }
        }

        /// <summary>
        /// The item after the one finished, if it is still the one spoken; at the end of the items the reading ends.
        /// </summary>
        private List<ReaderEntry> NextEntries(ReaderEnvironment environment, List<ReaderEntry> finished)
        {
            List<ReaderEntry> entries = null;
            lock (_lock)
            {
                // Only the first caller for a finished item advances: _entries is cleared below,
                // so later Speak loops or events for the same item get null.
                if (environment != _environment || finished != _entries)
                {
                    return null;
                }
                _entries = null;
                if (_items.MoveNext())
                {
                    entries = _items.Current;
                }
            }

            if (entries == null)
            {
                // At the end the voice has already finished, so it isn't stopped.
                EndReading(environment, false);
            }
            return entries;
        }

        private void ShowHighlight(ReaderEnvironment environment, TextIterator iterator)
        {
            int start;
            int end;
            lock (_lock)
            {
                if (environment != _environment)
                {
                    return;
                }
                // Example: an _offset of 100 and a word at 5–9 give 105–109 in the whole text.
                start = _offset + iterator.From;
                end = _offset + iterator.To;
                _highlightEnd = end;
            }
            environment.Text.Highlight(start, end);
        }

        private void Pause()
        {
            IVoice voice;
            lock (_lock)
            {
                if (_environment == null || _paused)
                {
                    return;
                }
                _paused = true;
                voice = _voice;
            }
            voice.PauseSpeaking();
        }

        private bool Continue()
        {
            IVoice voice;
            lock (_lock)
            {
                if (_environment == null || !_paused)
                {
                    return false;
                }
                _paused = false;
                voice = _voice;
            }
            voice.ContinueSpeaking();
            return true;
        }

        private void StopReading()
        {
            EndReading(_environment, true);
        }

        /// <summary>
        /// Ends the reading job: the voice is stopped if asked, the highlight cleared, and Stopped raised.
        /// </summary>
        private void EndReading(ReaderEnvironment environment, bool stopVoice)
        {
            IVoice voice;
            int end;
            lock (_lock)
            {
                // A null or replaced environment means the job has already ended, so Stopped is
                // raised once per job.
                if (environment == null || environment != _environment)
                {
                    return;
                }
                voice = _voice;
                end = _highlightEnd;
                _environment = null;
                _voice = null;
                _items = null;
                _entries = null;
            }

            // The handlers are removed before StopSpeaking, so the stop it causes can't advance
            // the job.
            voice.EncounterSync -= Voice_EncounterSync;
            voice.StoppedSpeaking -= Voice_StoppedSpeaking;
            voice.CallServiceError -= HandleCallServiceError;
            if (stopVoice)
            {
                voice.StopSpeaking();
            }
            if (end >= 0)
            {
                // Leaves an empty highlight at the end of the last one shown.
                environment.Text.Highlight(end, end);
            }
            Stopped?.Invoke(this, EventArgs.Empty);
        }

        private async void SaveAudio(string filename, string text)
        {
            var config = _readerConfig;
            // Empty text or no voice fails at once, with no save started.
            if (string.IsNullOrWhiteSpace(text) || !CheckConfiguration(config))
            {
                SaveAudioFinished?.Invoke(this, ProcessStatus.Failed);
                return;
            }

            // The save uses the configured voice, which the reading job may be using.
            StopReading();
            var voice = PrepareVoice(config);
            lock (_lock)
            {
                _saveAudioVoice = voice;
                _savingAudio = true;
            }
            voice.StoppedSpeaking += SaveAudioVoice_StoppedSpeaking;
            voice.CallServiceError += HandleCallServiceError;

            // Some voices have written the file when they return, others (the macOS one) have only started, and
            // say so with a stop at the end.
            var saved = false;
            try
            {
                saved = await voice.StartSpeakingToFile(filename, text);
            }
            catch (Exception e)
            {
                _log.LogException(GetType(), "Could not save the speech to " + filename, e);
            }

            // A voice that is still speaking has only started; its later stop reports OK.
            var speaking = voice.IsSpeaking;
            lock (_lock)
            {
                _savingAudio = false;
            }
            if (!saved)
            {
                FinishSaveAudio(voice, ProcessStatus.Failed);
            }
            else if (!speaking)
            {
                FinishSaveAudio(voice, ProcessStatus.OK);
            }
        }

        private void SaveAudioVoice_StoppedSpeaking()
        {
            IVoice voice;
            lock (_lock)
            {
                if (_savingAudio)
                {
                    return;
                }
                voice = _saveAudioVoice;
            }
            if (voice != null)
            {
                FinishSaveAudio(voice, ProcessStatus.OK);
            }
        }

        private void FinishSaveAudio(IVoice voice, ProcessStatus status)
        {
            lock (_lock)
            {
                // Already finished or replaced: each save reports only its first outcome.
                if (voice != _saveAudioVoice)
                {
                    return;
                }
                _saveAudioVoice = null;
            }
            voice.StoppedSpeaking -= SaveAudioVoice_StoppedSpeaking;
            voice.CallServiceError -= HandleCallServiceError;
            SaveAudioFinished?.Invoke(this, status);
        }

        private IVoice PrepareVoice(ReaderConfig config)
        {
            // Changes the configuration's own voice in place and returns that same instance.
            var voice = config.Voice;
            voice.Rate = (float)_readingSpeed;
            voice.HighlightStrategy = config.Highlight;
            voice.EnableHighlightTimer = config.Highlight.Word;
            // Mathematics is on only if the configuration asks for it and the provider supports it
            // for this voice.
            voice.Mathematics = config.ReadMathematics && _voiceProvider.SupportMathematics(voice.Identifier);
            SetAbbreviations(config);
            return voice;
        }

        /// <summary>
        /// Gives the parser the abbreviations of the voice's language (else of the profile's).
        /// </summary>
        private void SetAbbreviations(ReaderConfig config)
        {
            List<string> abbreviations;
            // The voice locale is tried first, then the profile locale, and a null locale is
            // looked up as the empty key. If neither is found, nothing is set.
            if (_abbreviations != null &&
                (_abbreviations.TryGetValue(config.Voice.Locale ?? string.Empty, out abbreviations) ||
                 _abbreviations.TryGetValue(config.ProfileLocale ?? string.Empty, out abbreviations)))
            {
                // This is a static call, so the list applies to every TextParser use after it.
                TextParser.SetAbbreviations(abbreviations);
            }
        }

        private async void Say(Func<Task> speech)
        {
            try
            {
                // Exceptions are caught and logged here because nothing awaits this async void
                // method.
                await speech();
            }
            catch (Exception e)
            {
                _log.LogException(GetType(), "The voice could not speak", e);
            }
        }
    }
}
