using AppKit;
using Foundation;

namespace GuiMac.GUI_Classes;

/// <summary>
/// A class that prevents the cursor of changing (for example to the selection cursor) on mouse hover
/// </summary>
public class TrackableLabel : TrackableTextField
{
    public TrackableLabel(string text = "")
    {
        Initialize();

        StringValue = text;
    }

    private void Initialize()
    {
        Editable = false;
        Selectable = false;
        Bordered = false;
        Bezeled = false;
        DrawsBackground = false;
        FocusRingType = NSFocusRingType.None;
        TranslatesAutoresizingMaskIntoConstraints = false;
        LineBreakMode = NSLineBreakMode.TruncatingTail;
        UsesSingleLineMode = true;
    }

    public override bool AcceptsFirstResponder() => false;
}
