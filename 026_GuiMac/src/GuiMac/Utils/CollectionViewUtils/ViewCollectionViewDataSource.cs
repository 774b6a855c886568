/*
 * Data source whose setup function builds one plain NSView per model, pinned directly into each
 * item's container view.
 */
using System;
using System.Collections.Generic;
using AppKit;

namespace GuiMac.Utils.CollectionViewUtils;

public class ViewCollectionViewDataSource<TM, TV>(IList<TM> models, Func<TM, TV> setup) 
    : StandardCollectionViewDataSource<TM, TV>(models, setup) where TV : NSView
{
    protected override void AttachView(StandardCollectionViewItem item, TV viewItem) => item.Attach(viewItem);
}
