/*
 * Search filters for list items. An empty or null search string matches every item.
 */
using Shared;
using Util;

namespace GuiMac.Utils;

public static class SearchUtils
{
    public static bool ShowInSearch(string itemString, string searchString)
    {
        return searchString.IsNullOrEmpty() || itemString.ContainsString(searchString);
    }

    public static bool ShowInSearch(BaseTermsListViewModel model, string searchString)
    {
        // A model matches when the search text occurs in its subject, publisher or title.
        return searchString.IsNullOrEmpty() || model.Subject.ContainsString(searchString)
                                           || model.Publisher.ContainsString(searchString)
                                           || model.Title.ContainsString(searchString);
    }
}
