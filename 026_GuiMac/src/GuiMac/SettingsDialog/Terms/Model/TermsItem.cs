/*
 * One selectable terms row inside a subject's content. It pairs a list view model with its terms
 * model, and sends every read or write of its selection state to that model.
 */
using AppKit;
using Foundation;
using Shared;

using GuiMac.Utils;

namespace GuiMac.SettingsDialog.Terms.Model
{
	public class TermsItem : ISubjectContentItem, IHasSelectableItem
	{
		public SubjectContent SubjectContent { get; }

		public TermsMenuViewController MenuController { get; }

		public BaseTermsListViewModel ListViewModel { get; }

		public BaseTermsModel Model { get; }

		public string LabelText { get; }

		public TermsItem(SubjectContent subjectContent, TermsMenuViewController menuController,
			BaseTermsListViewModel listViewModel, BaseTermsModel model, string labelText)
		{
			SubjectContent = subjectContent;
			MenuController = menuController;
			ListViewModel = listViewModel;
			Model = model;
			LabelText = labelText;
		}

		public bool ItemIsSelected()
		{
			return Model.ItemIsSelected();
		}

		public void SetSelected(bool selected)
		{
			Model.Selected = selected;
		}
	}
}
