using System.Runtime.InteropServices;

namespace GuiMac.SettingsDialog.Terms.Model
{
    /// <summary>
    /// Dummy item representing a "New custom terms"-button in a subject.
    /// Each subject has one (unless terms have been restricted).
    /// </summary>
	public class NewCustomTermsItem : ITermsMenuItem
	{
		public TermsMenuViewController MenuController { get; }

		public SubjectItem SubjectItem { get; }

		public NewCustomTermsItem(TermsMenuViewController menuController, SubjectItem subjectItem)
		{
			MenuController = menuController;
			SubjectItem = subjectItem;
		}

		public NFloat GetViewHeight()
		{
			return SubjectItem.Expanded ? 30f : 0f;
		}
	}
}
