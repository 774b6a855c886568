/*
 * Backs the options page of the settings menu, which has five switches and their labels. Each
 * switch pushes its new state to the parent settings controller through a Trigger method, and each
 * label forwards read-aloud requests to that same parent. Each time the page appears it
 * retranslates its labels and sets every switch from wherever that value lives: the parent's user
 * settings, the resource manager, the toolbar window, or the two local fields. The parent keeps
 * those local fields current through ReadSuggestionsChanged. Handlers are attached once in
 * ViewDidLoad, so the outlets must be connected by then.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.Utils;
using ObjCRuntime;
using Shared;

namespace GuiMac.SettingsMenu
{
    /// <summary>
    /// The settings menu page with the program's options: reading tool tips and suggestions aloud, punctuation in
    /// speech to text, image search and the orientation of the toolbar.
    /// </summary>
    [Register("SettingsMenuOptionsViewController")]
    public class SettingsMenuOptionsViewController : ChildViewController<SettingsMenuViewController>
    {
        /// <summary>
        /// Local copies for the two options that have no other source read here. ViewWillAppear
        /// shows them, and they are set by their switches or by ReadSuggestionsChanged.
        /// </summary>
        private bool _readSuggestions;
        private bool _sttPunctuation;

        #region Constructors

        public SettingsMenuOptionsViewController(NativeHandle handle) : base(handle)
        {
        }

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Every label's read-text request goes to one handler that passes it up to the parent.
            // Subscribing here, once per view load, keeps the handlers from being added again on
            // each appearance.
            HeaderLabel.ReadTextEvent += ReadTextEventHandler;
            ReadToolTipsLabel.ReadTextEvent += ReadTextEventHandler;
            ReadSuggestionsLabel.ReadTextEvent += ReadTextEventHandler;
            SttPunctuationLabel.ReadTextEvent += ReadTextEventHandler;
            ImageSearchLabel.ReadTextEvent += ReadTextEventHandler;
            VerticalToolbarLabel.ReadTextEvent += ReadTextEventHandler;

            ReadToolTipsSwitch.Activated += ReadToolTipsSwitch_Activated;
            ReadSuggestionsSwitch.Activated += ReadSuggestionsSwitch_Activated;
            SttPunctuationSwitch.Activated += SttPunctuationSwitch_Activated;
            ImageSearchSwitch.Activated += ImageSearchSwitch_Activated;
            VerticalToolbarSwitch.Activated += VerticalToolbarSwitch_Activated;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Runs on every appearance, not only at load, so a change of interface language made
            // elsewhere shows the next time the page opens.
            ReTranslateGui();

            ReadToolTipsSwitch.State = Parent.UserSettings.GetReadToolTipsState() ? 1 : 0;
            ReadSuggestionsSwitch.State = _readSuggestions ? 1 : 0;
            SttPunctuationSwitch.State = _sttPunctuation ? 1 : 0;
            ImageSearchSwitch.State = Parent.ResourceManager.DoSearchGoogleImages ? 1 : 0;
            // With no locations window the comparison with null is false, so the switch shows off
            // (0).
            VerticalToolbarSwitch.State = Parent.Parent.LocationsWindow?.Orientation == ToolbarOrientation.Vertical ? 1 : 0;
        }

        public void ReadSuggestionsChanged(bool state)
        {
            _readSuggestions = state;
            // Before the view loads the outlets are not set, so the value is only kept here and
            // ViewWillAppear shows it later.
            if (ViewLoaded)
            {
                ReadSuggestionsSwitch.State = state ? 1 : 0;
            }
        }

        #endregion

        private void ReTranslateGui()
        {
            HeaderLabel.StringValue = Resources.menu_options;
            ReadToolTipsLabel.StringValue = Resources.ReadToolTips;
            ReadSuggestionsLabel.StringValue = Resources.ReadFromWordlistLabel;
            SttPunctuationLabel.StringValue = Resources.SpeechToText;
            ImageSearchLabel.StringValue = Resources.UseGoogleImageSearch;
        }

        private void ReadToolTipsSwitch_Activated(object sender, EventArgs e)
        {
            // No local copy is kept. The state is read back from the parent's user settings when
            // the page next appears.
            Parent.TriggerReadToolTipsUpdated(ReadToolTipsSwitch.State == 1);
        }

        private void ReadSuggestionsSwitch_Activated(object sender, EventArgs e)
        {
            _readSuggestions = ReadSuggestionsSwitch.State == 1;
            Parent.TriggerReadSuggestionsUpdated(_readSuggestions);
        }

        private void SttPunctuationSwitch_Activated(object sender, EventArgs e)
        {
            _sttPunctuation = SttPunctuationSwitch.State == 1;
            Parent.TriggerSttPunctuationStateUpdated(_sttPunctuation);
        }

        private void ImageSearchSwitch_Activated(object sender, EventArgs e)
        {
            var state = ImageSearchSwitch.State == 1;
            // Written to the resource manager, which stores it, before the parent is told, so the
            // stored value is current when listeners run.
            Parent.ResourceManager.DoSearchGoogleImages = state;
            Parent.TriggerImageSearchStateUpdated(state);
        }

        private void VerticalToolbarSwitch_Activated(object sender, EventArgs e)
        {
            Parent.TriggerToolbarOrientationUpdated(VerticalToolbarSwitch.State == 1 ? ToolbarOrientation.Vertical : ToolbarOrientation.Horizontal);
        }

        private void ReadTextEventHandler(object sender, string e)
        {
            // Passes this page, not the label, as the sender.
            Parent?.ReadTextEventHandler(this, e);
        }

        #region Outlets

        [Outlet]
        TrackableTextField HeaderLabel { get; set; }

        [Outlet]
        TrackableTextField ReadToolTipsLabel { get; set; }

        [Outlet]
        NSSwitch ReadToolTipsSwitch { get; set; }

        [Outlet]
        TrackableTextField ReadSuggestionsLabel { get; set; }

        [Outlet]
        NSSwitch ReadSuggestionsSwitch { get; set; }

        [Outlet]
        TrackableTextField SttPunctuationLabel { get; set; }

        [Outlet]
        NSSwitch SttPunctuationSwitch { get; set; }

        [Outlet]
        TrackableTextField ImageSearchLabel { get; set; }

        [Outlet]
        NSSwitch ImageSearchSwitch { get; set; }

        [Outlet]
        TrackableTextField VerticalToolbarLabel { get; set; }

        [Outlet]
        NSSwitch VerticalToolbarSwitch { get; set; }

        #endregion
    }
}
