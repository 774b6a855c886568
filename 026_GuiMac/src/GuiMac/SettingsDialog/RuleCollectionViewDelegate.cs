using AppKit;
using Foundation;

namespace GuiMac.SettingsDialog
{
	/// <summary>
	/// Opens (or closes) the rule group that the user selects in one of the alternative rules lists.
	/// </summary>
	public class RuleCollectionViewDelegate : NSCollectionViewDelegateFlowLayout
	{
		public SettingsSpellingAidViewController ParentViewController { get; set; }

		public RuleCollectionViewDelegate (SettingsSpellingAidViewController parentViewController)
		{
			ParentViewController = parentViewController;
		}

		public override void ItemsSelected (NSCollectionView collectionView, NSSet indexPaths)
		{
			var paths = indexPaths.ToArray<NSIndexPath> ();
			if (paths.Length == 0 || !(collectionView.DataSource is RulesCollectionViewDataSource dataSource)) {
				return;
			}

			var index = (int)paths [0].Item;
			if (index < dataSource.Data.Count) {
				var rule = dataSource.Data [index];
				rule.Open = !rule.Open;
				ParentViewController.RuleClicked (rule);
			}
		}
	}
}
