/*
 * A text field set up as a static, single-line caption that cannot be edited, selected, focused or
 * become first responder, and truncates long text with an ellipsis.
 */
using System;
using AppKit;
using CoreGraphics;

using GuiMac.Utils;

namespace GuiMac.GUI_Classes
{
	public class Label : ResizableTextField
	{
		public Label(String text = "")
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
			// Auto Layout constraints, not the autoresizing mask, must position this label.
			TranslatesAutoresizingMaskIntoConstraints = false;

			LineBreakMode = NSLineBreakMode.TruncatingTail;
			UsesSingleLineMode = true;
		}

		public override bool AcceptsFirstResponder()
		{
			return false;
		}
	}
}
