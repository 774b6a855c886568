/*
 * Holds the rows shown under one subject: publisher labels and selectable terms, built from the
 * subject's terms list view models. It is sorted by publisher, then title, and filtered by search.
 * Its height depends on how many rows it has and on whether the parent SubjectItem is expanded.
 * Selecting the whole subject sets every terms row and raises ModelSelectedChanged once.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Shared;
using Shared.ViewModels;
using GuiMac.Utils;
using System.Runtime.InteropServices;

namespace GuiMac.SettingsDialog.Terms.Model
{
    /// <summary>Content of a subject</summary>
	public class SubjectContent : ITermsMenuItem
	{
		public event EventHandler ModelSelectedChanged;

		public TermsMenuViewController MenuController { get; }

		public SubjectItem SubjectItem { get; }

		public List<BaseTermsListViewModel> TermsListViewModels { get; }

		public List<ISubjectContentItem> ContentItems { get; } = new List<ISubjectContentItem>();

		public SubjectContent(TermsMenuViewController menuController, SubjectItem subjectItem,
			List<BaseTermsListViewModel> termsListViewModels)
		{
			MenuController = menuController;
			SubjectItem = subjectItem;
			TermsListViewModels = termsListViewModels;
		}

		public NFloat GetViewHeight()
		{
			// Each row is 30 high, plus 10 of padding. Three rows give 3*30+10 = 100, and a
			// collapsed subject gives 0, which hides it.
			return SubjectItem.Expanded ? ContentItems.Count * 30f + 10f : 0f;
		}

		public void CreateItemList(string searchString)
		{
			ContentItems.Clear();

			var comparer = SubjectItem.MenuController.StringComparer;
			var sortedList = TermsListViewModels;
			// sortedList is the same list object, so this sorts TermsListViewModels in place.
			sortedList.Sort(
				(a, b) =>
				{
					var compareValue = comparer.Compare(a.Publisher, b.Publisher);
					return (compareValue != 0) ? compareValue : comparer.Compare(a.Title, b.Title);
				});

			// A label is added only when the publisher changes between items that pass the search.
			// Publishers A, A, B give: label A, term, term, label B, term.
			string previousPublisher = null;
			foreach (var listViewModel in sortedList)
			{
                if (SearchUtils.ShowInSearch(listViewModel, searchString))
                {
                    // An item with no publisher gets no label and leaves previousPublisher as it
                    // was.
                    if (listViewModel.Publisher != null && !listViewModel.Publisher.Equals(previousPublisher))
                    {
                        previousPublisher = listViewModel.Publisher;
                        //no need for label for my terms
                        if (!(listViewModel is MyTermsListViewModel))
                        {
                        var publisherItem = new PublisherItem(MenuController, this, listViewModel.Publisher);
                        ContentItems.Add(publisherItem);
                    }
                    }

                    var termsModel = MenuController.MakeTermsModel(listViewModel, false);
                    var termsItem = new TermsItem(this,
                    MenuController, listViewModel, termsModel, listViewModel.Title);
                    ContentItems.Add(termsItem);
                }
			}
		}

		public NSCellStateValue DetermineSubjectSelectedState()
		{
			return ViewUtils.DetermineSelectedState(ContentItems);
		}

		public void SetSelectedSubject(bool selected)
		{
			// Publisher labels are skipped; only TermsItem rows hold a selection.
			foreach (var contentItem in ContentItems)
			{
				if (contentItem is TermsItem termsItem)
				{
					termsItem.SetSelected(selected);
				}
			}

			ModelSelectedChanged?.Invoke(this, null);
		}
	}
}
