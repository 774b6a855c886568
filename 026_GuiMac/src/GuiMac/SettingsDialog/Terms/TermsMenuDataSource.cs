/*
 * Feeds the terms menu collection view from a list of menu items. Each row's height comes from a
 * caller-supplied selector, and the index of an item can be looked up by reference identity.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

using CoreGraphics;

using CGSize = CoreGraphics.CGSize;

using GuiMac.SettingsDialog.Terms.Model;
using GuiMac.Utils.CollectionViewUtils;
using GuiMac.Utils;
using System.Runtime.InteropServices;

namespace GuiMac.SettingsDialog.Terms
{
	public class TermsMenuDataSource : ControllerCollectionViewDataSource<ITermsMenuItem, BaseTermsMenuItemViewController>
	{
		private readonly Func<ITermsMenuItem, NFloat> _itemHeightSelector;

		public TermsMenuDataSource(IList<ITermsMenuItem> models,
			Func<ITermsMenuItem, BaseTermsMenuItemViewController> setup,
			Func<ITermsMenuItem, NFloat> itemHeightSelector)
			: base(models, setup)
		{
			// A null selector throws at construction, not later when a height is first asked for.
			_itemHeightSelector = itemHeightSelector ?? throw new ArgumentNullException(nameof(itemHeightSelector));
		}

		public NFloat HeightAt(int row)
		{
			return _itemHeightSelector(Models[row]);
		}

		/// <summary>
		/// Uses a linear scan that matches the same object, not an equal one, and returns -1 when
		/// the item is not in the list.
		/// </summary>
		public int IndexOf(ITermsMenuItem model)
		{
			for (int i = 0; i < Models.Count; i++)
			{
				if (ReferenceEquals(Models[i], model))
				{
					return i;
				}
			}

			return -1;
		}
	}
}
