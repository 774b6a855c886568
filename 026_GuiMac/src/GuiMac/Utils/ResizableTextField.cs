/*
 * A text field whose width follows its text. MakeResizable replaces the field's width constraint
 * and stores a resize action that measures the current string. That action runs on each Changed
 * event or when ResizeNow is called.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GuiMac.Utils;

public abstract class ResizableTextField : NSTextField
{
    private Action? _resizeAction;
    private EventHandler? _changedHandler;

    public ResizableTextField() : base()
    {
    }

    public ResizableTextField(ObjCRuntime.NativeHandle handle) : base(handle)
    {
    }

    public void MakeResizable(nfloat startWidth, nfloat maxWidth, nfloat defaultWidth)
    {
        // Single-line, scrollable and clipping settings keep long text on one line, scrolling
        // inside the capped width.
        UsesSingleLineMode = true;
        Cell.Scrollable = true;
        LineBreakMode = NSLineBreakMode.Clipping;

        // Only the first width constraint found is removed. Breaking at once also avoids changing
        // the collection while looping over it.
        foreach (var constraint in Constraints)
        {
            if (constraint.FirstAttribute == NSLayoutAttribute.Width)
            {
                RemoveConstraint(constraint);
                break;
            }
        }

        TranslatesAutoresizingMaskIntoConstraints = false;

        var widthConstraint = WidthAnchor.ConstraintEqualTo(startWidth);
        widthConstraint.Active = true;

        _resizeAction = () =>
        {
            var newString = new NSString(StringValue);

            // Blank or whitespace text falls back to defaultWidth.
            if (string.IsNullOrWhiteSpace(newString))
            {
                widthConstraint.Constant = defaultWidth;
            }
            else
            {
                var attributes = new NSMutableDictionary()
                {
                    [NSStringAttributeKey.Font] = Font
                };
                var textSize = newString.StringSize(attributes);

                // The measured width gets 10 points of padding and is capped at maxWidth. With a
                // cap of 150, text measuring 80 gives 90 and text measuring 200 gives 150.
                var newWidth = Math.Min(textSize.Width + 10, maxWidth);
                widthConstraint.Constant = (nfloat)newWidth;
            }
        };

        // The previous handler is removed so that calling MakeResizable again does not stack
        // resize handlers.
        if (this._changedHandler != null)
        {
            this.Changed -= this._changedHandler;
        }

        this._changedHandler = (_, _) => _resizeAction();
        this.Changed += this._changedHandler;
    }

    /// <summary>
    /// Changed is raised by user edits, so call this after setting StringValue in code. It does
    /// nothing before MakeResizable has run.
    /// </summary>
    public void ResizeNow()
    {
        _resizeAction?.Invoke();
    }
}
