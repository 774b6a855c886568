/*
 * Sizes and shows terms menu cells. Widths come from the base delegate and heights from a
 * row-height callback. Rows whose height is zero or less are hidden, which is how collapsed
 * subjects vanish.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using CGSize = CoreGraphics.CGSize;
using GuiMac.Utils.CollectionViewUtils;
using System.Runtime.InteropServices;

namespace GuiMac.SettingsDialog.Terms
{
	public class TermsMenuDelegate : StandardCollectionViewDelegate
	{
		private readonly Func<int, NFloat> _heightForRow;

		public TermsMenuDelegate(Func<int, NFloat> heightForRow, float padding = 5)
			: base(0, padding)
		{
			_heightForRow = heightForRow ?? throw new ArgumentNullException(nameof(heightForRow));
		}

		public override CGSize SizeForItem(NSCollectionView cv, NSCollectionViewLayout layout, NSIndexPath indexPath)
		{
			var width = GetWidthForItem(cv);
			var height = _heightForRow((int)indexPath.Item);

            return new CGSize(width, height);
		}

		public override void WillDisplayItem(NSCollectionView collectionView, NSCollectionViewItem item, NSIndexPath indexPath)
		{
			// A row with a height of 0, such as the content of a collapsed subject, is hidden and
			// also made fully transparent.
			var hidden = _heightForRow((int)indexPath.Item) <= 0;
			item.View.Hidden = hidden;
			item.View.AlphaValue = hidden ? 0 : 1;
		}
	}
}
