/*
 * Data source whose setup function builds one NSViewController per model; each item hosts that
 * controller's view.
 */
using System;
using System.Collections.Generic;
using AppKit;

namespace GuiMac.Utils.CollectionViewUtils;

public class ControllerCollectionViewDataSource<TM, TC>(IList<TM> models, Func<TM, TC> setup) 
    : StandardCollectionViewDataSource<TM, TC>(models, setup) where TC : NSViewController
{
    protected override void AttachView(StandardCollectionViewItem item, TC viewItem) => item.Attach(viewItem);
}
