/*
 * The expandable header row of one subject. It links to that subject's content and to its "new
 * custom terms" row. Changing Expanded asks the menu controller to re-measure those two rows,
 * whose heights read Expanded and drop to 0 when it is collapsed.
 */
using System;
using AppKit;
using Shared;
using Shared.ViewModels;
using System.Runtime.InteropServices;

namespace GuiMac.SettingsDialog.Terms.Model
{
    /// <summary>
    /// Represents the label for the subject (e.g. "My terms" or "Termbank") which can be expanded.
    /// </summary>
    public class SubjectItem : ITermsMenuItem
    {
        public event EventHandler ModelSelectedChanged;

        public TermsMenuViewController MenuController { get; }

		public TermsSubjectViewModel SubjectViewModel { get; }

        public SubjectContent Content { get; set; }

		public NewCustomTermsItem NewCustomTermsItem { get; set; }

        public bool Expanded { get; private set; }

        public SubjectItem(TermsMenuViewController menuController, TermsSubjectViewModel subjectViewModel)
        {
            MenuController = menuController;
            SubjectViewModel = subjectViewModel;
        }

        public void SetExpanded(bool expanded)
        {
            // Expanded must be stored before the notifications, because the heights they trigger
            // read it.
            Expanded = expanded;
			if (Content != null)
			{
				MenuController.NotifyItemHeightChanged(Content);
			}
			if (NewCustomTermsItem != null)
			{
				MenuController.NotifyItemHeightChanged(NewCustomTermsItem);
			}
        }
			
        /// <summary>
        /// Only raises the event; working out the state is left to its handlers.
        /// </summary>
        public void DetermineSelectedState()
        {
            ModelSelectedChanged?.Invoke(this, null);
        }

        /// <summary>
        /// The header row is always 30 high, whether it is expanded or not.
        /// </summary>
        public NFloat GetViewHeight()
        {
            return 30f;
        }
    }
}
