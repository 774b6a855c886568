/*
 * Collection view data source that puts a header view controller in item 0 and shifts the
 * term-word models down by one.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using GuiMac.SettingsDialog.Terms;
using GuiMac.Utils;
using GuiMac.Utils.CollectionViewUtils;

namespace GuiMac
{
    public class MyTermWordsDataSource : ControllerCollectionViewDataSource<MyTermWordModel, MyTermWordItemViewController>
    {
        private readonly MyTermContentViewController _headerController;

        public MyTermWordsDataSource(IList<MyTermWordModel> models, MyTermContentViewController headerController, Func<MyTermWordModel, MyTermWordItemViewController> setup) : base(models, setup)
        {
            _headerController = headerController;
        }

        public override nint GetNumberofItems(NSCollectionView cv, nint section)
        {
            // One extra item for the header: three models give four items.
            return Models.Count + 1;
        }

        public override NSCollectionViewItem GetItem(NSCollectionView cv, NSIndexPath indexPath)
        {
            if (indexPath.Item == 0)
            {
                var headerItem = (StandardCollectionViewItem) cv.MakeItem("StandardCollectionViewItem", indexPath);
                
                headerItem.Attach(_headerController);
                // Priority 1000 is required compression resistance and 250 is low hugging, so the
                // header keeps its full width horizontally but may stretch.
                _headerController.View.SetContentCompressionResistancePriority(1000, NSLayoutConstraintOrientation.Horizontal);
                _headerController.View.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
                
                return headerItem;
            }

            // Example: item 3 maps to model index 2.
            int modelIndex = (int) indexPath.Item - 1;
            return CreateItem(cv, indexPath, modelIndex);
        }
    }
}
