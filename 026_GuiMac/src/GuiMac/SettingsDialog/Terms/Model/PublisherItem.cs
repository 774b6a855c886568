/*
 * A menu row that shows one publisher's name as a label above that publisher's terms in a
 * subject's content.
 */
namespace GuiMac.SettingsDialog.Terms.Model
{
	/// <summary>Label for a publisher within a subject</summary>
	public class PublisherItem : ISubjectContentItem
	{
		public TermsMenuViewController MenuController { get; }

		public SubjectContent SubjectContent { get; }

		public string LabelText { get; }

		public PublisherItem(TermsMenuViewController menuController, SubjectContent subjectContent, string labelText)
		{
			MenuController = menuController;
			SubjectContent = subjectContent;
			LabelText = labelText;
		}
	}
}
