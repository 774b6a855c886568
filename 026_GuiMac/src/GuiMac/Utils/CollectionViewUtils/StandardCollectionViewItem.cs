/*
 * Generic collection view item whose own view is an empty NSView container. The data sources place
 * a model's view, or a controller's view, inside it with edge-to-edge constraints. On reuse it
 * clears subviews, detaches child controllers and undoes the hiding applied by
 * NotifyItemHeightChanged.
 */
using AppKit;
using Foundation;

namespace GuiMac.Utils.CollectionViewUtils;

[Register("StandardCollectionViewItem")]
public class StandardCollectionViewItem : NSCollectionViewItem
{
    public StandardCollectionViewItem(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    public StandardCollectionViewItem()
    {
    }
    
    [Export("initWithCoder:")]
    public StandardCollectionViewItem(NSCoder coder) : base(NSObjectFlag.Empty)
    {
    }

    public override void LoadView()
    {
        // A plain container view is created here instead of being loaded from a nib.
        View = new NSView();
    }

    public void Attach(NSViewController controller) => Attach(controller.View);
    public void Attach(NSView view)
    {
        // Autoresizing-mask translation is turned off so that only the four edge constraints
        // position the view.
        view.TranslatesAutoresizingMaskIntoConstraints = false;
        // Views already inside this container are not added or constrained again, which avoids
        // duplicate constraints.
        if (view.Superview != View)
        {
            view.RemoveFromSuperview();
            View.AddSubview(view);
            NSLayoutConstraint.ActivateConstraints(
            [
                view.LeadingAnchor.ConstraintEqualTo(View.LeadingAnchor),
                view.TrailingAnchor.ConstraintEqualTo(View.TrailingAnchor),
                view.TopAnchor.ConstraintEqualTo(View.TopAnchor),
                view.BottomAnchor.ConstraintEqualTo(View.BottomAnchor),
            ]);
        }
    }

    /// <summary>
    /// Exported under the Objective-C selector so that AppKit calls it when the item is reused.
    /// </summary>
    [Export("prepareForReuse")]
    public void PrepareForReuse_()
    {
        foreach (NSView subview in View.Subviews) subview.RemoveFromSuperview();
        foreach (NSViewController controller in ChildViewControllers) controller.RemoveFromParentViewController();
        // Undoes the Hidden and AlphaValue changes that NotifyItemHeightChanged may have made for
        // an earlier row.
        View.Hidden = false;
        View.AlphaValue = 1;
    }
}
