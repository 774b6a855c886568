/*
 * Shows one user-defined term word as a row with a selection checkbox, a label and an edit button,
 * and reports changes through two events. Each appearance pushes the model's selection and word
 * into the controls and hooks the label's text-reading event to the parent controller;
 * disappearing unhooks it. The edit button switches the label between display and edit mode, and
 * leaving edit mode commits the trimmed text to the model and raises ModelWordChanged with the old
 * and new word. Model must be set before the view appears, because appearing reads Model.Selected
 * and Model.Word.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.Utils;
using GuiMac.Utils.EventArguments;
using ObjCRuntime;
using Shared;

namespace GuiMac.SettingsDialog.Terms
{
    [Register("MyTermWordItemViewController")]
    public class MyTermWordItemViewController : NSViewController, IHasSelectableItem
    {
        private ILog _log;
        /// <summary>
        /// Parent whose HandleReadTextEvent is currently subscribed to the label, or null when none
        /// is. It is kept so ViewDidDisappear removes the same handler even if Parent was
        /// reassigned in the meantime.
        /// </summary>
        private MyTermViewController _trackedParent;

        public event EventHandler<MyTermWordModel> ModelSelectedChanged;
        public event EventHandler<StringEventArgs> ModelWordChanged;

        public MyTermWordModel Model { get; set; }
        public MyTermViewController Parent { get; set; }

        public MyTermWordItemViewController(NativeHandle handle) : base(handle)
        {
        }

        [Outlet] private NSButton CheckBox { get; set; }
        [Outlet] private TrackableButton EditButton { get; set; }
        [Outlet] private TrackableTextField Label { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            _log = AppDelegate.Log;

            CheckBox.Activated += CheckBox_Activated;
            EditButton.Activated += EditButton_Activated;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Syncs the checkbox from the model and raises ModelSelectedChanged on every
            // appearance, not only on user clicks.
            SetSelected();
            InitTracking();

            // Resizing is set up before the text is assigned, and ResizeNow runs after, so the
            // label is sized to the current word.
            Label.MakeResizable(Label.Frame.Width, 250, 100);
            Label.StringValue = Model.Word;
            Label.ResizeNow();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            if (_trackedParent != null)
            {
                Label.ReadTextEvent -= _trackedParent.HandleReadTextEvent;
                _trackedParent = null;
            }
        }

        /// <summary>
        /// Subscribes at most once: the _trackedParent guard stops repeated ViewWillAppear calls
        /// without a disappear in between from adding the handler twice. Does nothing while Parent
        /// is null.
        /// </summary>
        private void InitTracking()
        {
            var parent = Parent;
            if (parent != null && _trackedParent == null)
            {
                Label.ReadTextEvent += parent.HandleReadTextEvent;
                _trackedParent = parent;
            }
        }

        private void EditButton_Activated(object sender, EventArgs e)
        {
            Label.Editable = !Label.Editable;
            if (Label.Editable)
            {
                Label.Bezeled = true;
                Label.DrawsBackground = true;
                Label.BackgroundColor = NSColor.White;
                Label.Selectable = true;
                Label.BecomeFirstResponder();
            }
            else
            {
                Label.Bezeled = false;
                Label.DrawsBackground = false;
                Label.BackgroundColor = NSColor.Clear;
                Label.Selectable = false;
                // Focus is taken off the label before SaveWord reads its text.
                View.Window.MakeFirstResponder(null);

                SaveWord();
            }
        }

        private void CheckBox_Activated(object sender, EventArgs e)
        {
            // The sender passed on is the checkbox, while SetSelected passes this controller.
            Model.Selected = CheckBox.State == NSCellStateValue.On;
            CheckBox.SetCheckBoxImage(CheckBox.State);
            ModelSelectedChanged(sender, Model);
        }

        public void SetSelected()
        {
            CheckBox.State = Model.Selected ? NSCellStateValue.On : NSCellStateValue.Off;
            CheckBox.SetCheckBoxImage(CheckBox.State);
            ModelSelectedChanged(this, Model);
        }

        public bool ItemIsSelected()
        {
            return Model.ItemIsSelected();
        }

        /// <summary>
        /// Updates model and label directly without raising ModelWordChanged.
        /// </summary>
        public void SetWord(string word)
        {
            Model.Word = word;
            Label.StringValue = word;
        }

        /// <summary>
        /// Raises ModelWordChanged even when nothing changed. For example, "cat " typed over "cat"
        /// is trimmed to "cat" and sent as ("cat", "cat"). An all-blank entry becomes an empty
        /// word.
        /// </summary>
        private void SaveWord()
        {
            var oldWord = Model.Word;
            var newWord = Label.StringValue.Trim();
            Model.Word = newWord;

            ModelWordChanged(this, new StringEventArgs(oldWord, newWord));
        }

        /// <summary>
        /// Disposes and nulls each outlet; the null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (Label != null)
            {
                Label.Dispose();
                Label = null;
            }

            if (CheckBox != null)
            {
                CheckBox.Dispose();
                CheckBox = null;
            }

            if (EditButton != null)
            {
                EditButton.Dispose();
                EditButton = null;
            }
        }
    }
}
