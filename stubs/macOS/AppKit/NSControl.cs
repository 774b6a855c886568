// Stand-in (macOS frameworks): AppKit's controls (NSControl and its cells, buttons, text fields, sliders, switches,
// pop-up buttons, image views, progress indicators, boxes, stack, scroll and text views). A control keeps its value
// and settings and draws nothing. PerformClick is a click: it raises Activated and sends the control's Action to
// its Target; a pop-up button's selection and a text field's text change only when the code sets them. A check box
// bound to a key path (NSBinding.cs) writes its new state there before its action is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1
    }

    public enum NSTextAlignment : ulong
    {
        Left = 0,
        Right = 1,
        Center = 2
    }

    public enum NSLineBreakMode : ulong
    {
        ByWordWrapping = 0,
        Clipping = 2,
        TruncatingTail = 4
    }

    public enum NSFocusRingType : ulong
    {
        None = 1
    }

    public enum NSBackgroundStyle : long
    {
        Lowered = 3
    }

    public enum NSButtonType : ulong
    {
        Switch = 3
    }

    public enum NSBezelStyle : ulong
    {
        ShadowlessSquare = 6,
        SmallSquare = 10,
        TexturedSquare = 8
    }

    public enum NSCellImagePosition : ulong
    {
        ImageOnly = 1,
        ImageLeft = 2,
        ImageAbove = 5,
        ImageLeading = 7
    }

    public enum NSImageScale : ulong
    {
        ProportionallyDown = 0,
        AxesIndependently = 1,
        ProportionallyUpOrDown = 3
    }

    public enum NSImageAlignment : ulong
    {
        Center = 0
    }

    public enum NSPopUpArrowPosition : ulong
    {
        ArrowAtCenter = 1
    }

    public enum NSTickMarkPosition : ulong
    {
        Below = 0
    }

    public class NSCell : NSObject
    {
        public NSCell()
        {
        }

        protected internal NSCell(IntPtr handle) : base(handle)
        {
        }

        public string Title { get; set; } = string.Empty;

        public NSImage Image { get; set; }

        public NSLineBreakMode LineBreakMode { get; set; }

        public NSFocusRingType FocusRingType { get; set; }

        public NSBackgroundStyle BackgroundStyle { get; set; }

        public bool Bordered { get; set; }

        public bool Scrollable { get; set; }
    }

    public class NSActionCell : NSCell
    {
        public NSActionCell()
        {
        }

        protected internal NSActionCell(IntPtr handle) : base(handle)
        {
        }

        public event EventHandler Activated;

        internal void RaiseActivated(NSObject sender) => Activated?.Invoke(sender, EventArgs.Empty);
    }

    public class NSButtonCell : NSActionCell
    {
        public NSButtonCell()
        {
        }

        protected internal NSButtonCell(IntPtr handle) : base(handle)
        {
        }

        public NSAttributedString AttributedTitle { get; set; }

        public NSColor BackgroundColor { get; set; }

        public virtual void DrawImage(NSImage image, CGRect frame, NSView controlView)
        {
        }

        public virtual CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView) => frame;
    }

    public class NSPopUpButtonCell : NSButtonCell
    {
        public NSPopUpArrowPosition ArrowPosition { get; set; }
    }

    public class NSTextFieldCell : NSActionCell
    {
        public NSColor BackgroundColor { get; set; }
    }

    public class NSSearchFieldCell : NSTextFieldCell
    {
        public bool SendsSearchStringImmediately { get; set; }

        public bool SendsWholeSearchString { get; set; }
    }

    public class NSSliderCell : NSActionCell
    {
        public double MinValue { get; set; }

        public double MaxValue { get; set; } = 1;

        public double DoubleValue { get; set; }

        public virtual void DrawBar(CGRect aRect, bool flipped)
        {
        }
    }

    public class NSControl : NSView
    {
        NSCell _cell;

        public NSControl()
        {
        }

        public NSControl(CGRect frameRect) : base(frameRect)
        {
        }

        protected internal NSControl(IntPtr handle) : base(handle)
        {
        }

        protected internal NSControl(NativeHandle handle) : base(handle)
        {
        }

        public NSControl(NSCoder coder) : base(coder)
        {
        }

        public event EventHandler Activated;

        public NSObject Target { get; set; }

        public Selector Action { get; set; }

        internal Action WriteBoundValue { get; set; }

        public NSCell Cell
        {
            get => _cell ??= CreateCell();
            set => _cell = value;
        }

        internal virtual NSCell CreateCell() => new NSActionCell();

        public bool Enabled { get; set; } = true;

        public virtual string StringValue { get; set; } = string.Empty;

        public NSAttributedString AttributedStringValue
        {
            // Attributes are lost both ways: the getter wraps the plain string and the setter
            // keeps only the text, unlike AppKit.
            get => new NSAttributedString(StringValue);
            set => StringValue = value?.Value ?? string.Empty;
        }

        public double DoubleValue
        {
            get => double.TryParse(StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
            set => StringValue = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public int IntValue
        {
            get => (int)DoubleValue;
            set => DoubleValue = value;
        }

        public NSFont Font { get; set; }

        public NSTextAlignment Alignment { get; set; }

        public NSLineBreakMode LineBreakMode { get; set; }

        public bool UsesSingleLineMode { get; set; }

        public NSText CurrentEditor { get; internal set; }

        public void SizeToFit()
        {
            SetFrameSize(NSFont.Measure(StringValue, Font));
        }

        public virtual void PerformClick(NSObject sender)
        {
            if (!Enabled)
            {
                return;
            }
            Clicked();
            WriteBoundValue?.Invoke();
            Activated?.Invoke(this, EventArgs.Empty);
            (Cell as NSActionCell)?.RaiseActivated(this);
            if (Action != null)
            {
                ExportedMethods.Send(Target, Action.Name, this);
            }
        }

        internal virtual void Clicked()
        {
        }
    }

    public class NSButton : NSControl
    {
        NSButtonType _type;

        public NSButton()
        {
        }

        public NSButton(CGRect frameRect) : base(frameRect)
        {
        }

        protected internal NSButton(IntPtr handle) : base(handle)
        {
        }

        protected internal NSButton(NativeHandle handle) : base(handle)
        {
        }

        public NSButton(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSButtonCell();

        public new NSButtonCell Cell
        {
            get => (NSButtonCell)base.Cell;
            set => base.Cell = value;
        }

        /// <summary>
        /// Kept on the button and not passed to its cell, unlike AppKit, where a button's title is
        /// its cell's title.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        public NSAttributedString AttributedTitle
        {
            // Built from the plain Title, so attributes set through it are lost, unlike AppKit,
            // which keeps them.
            get => new NSAttributedString(Title);
            set => Title = value?.Value ?? string.Empty;
        }

        // the button's image is its cell's, as in AppKit
        public NSImage Image
        {
            get => Cell.Image;
            set => Cell.Image = value;
        }

        public NSImage AlternateImage { get; set; }

        public NSCellImagePosition ImagePosition { get; set; }

        public NSImageScale ImageScaling { get; set; }

        public NSCellStateValue State { get; set; }

        /// <summary>
        /// Kept on the button and not passed to its cell, unlike AppKit, where this property is the
        /// cell's.
        /// </summary>
        public bool Bordered { get; set; } = true;

        public NSBezelStyle BezelStyle { get; set; }

        public NSColor BezelColor { get; set; }

        public NSColor ContentTintColor { get; set; }

        public NSFocusRingType FocusRingType { get; set; }

        public void SetButtonType(NSButtonType aType)
        {
            _type = aType;
        }

        internal override void Clicked()
        {
            // Only the Switch type changes its state on a click, unlike AppKit, where other types,
            // such as radio or push on/push off buttons, change it too.
            if (_type == NSButtonType.Switch)
            {
                State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
            }
        }
    }

    public class NSSwitch : NSControl
    {
        public NSSwitch()
        {
        }

        protected internal NSSwitch(IntPtr handle) : base(handle)
        {
        }

        protected internal NSSwitch(NativeHandle handle) : base(handle)
        {
        }

        public NSSwitch(NSCoder coder) : base(coder)
        {
        }

        public nint State { get; set; }

        internal override void Clicked()
        {
            State = State == 0 ? 1 : 0;
        }
    }

    public class NSTextFieldDelegate : NSObject
    {
        public virtual void Changed(NSNotification notification)
        {
        }
    }

    public class NSTextField : NSControl
    {
        public NSTextField()
        {
        }

        public NSTextField(CGRect frameRect) : base(frameRect)
        {
        }

        protected internal NSTextField(IntPtr handle) : base(handle)
        {
        }

        protected internal NSTextField(NativeHandle handle) : base(handle)
        {
        }

        public NSTextField(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSTextFieldCell();

        public new NSTextFieldCell Cell
        {
            get => (NSTextFieldCell)base.Cell;
            set => base.Cell = value;
        }

        public event EventHandler Changed;

        public event EventHandler EditingEnded;

        public NSTextFieldDelegate Delegate { get; set; }

        public string PlaceholderString { get; set; }

        public NSColor TextColor { get; set; }

        public NSColor BackgroundColor { get; set; }

        public bool DrawsBackground { get; set; }

        public bool Editable { get; set; } = true;

        public bool Selectable { get; set; } = true;

        public bool Bezeled { get; set; } = true;

        public bool Bordered { get; set; }

        public NSFocusRingType FocusRingType { get; set; }

        public NFloat PreferredMaxLayoutWidth { get; set; }

        public virtual void DidChange(NSNotification notification)
        {
            Changed?.Invoke(this, EventArgs.Empty);
            Delegate?.Changed(notification);
        }

        public virtual void DidEndEditing(NSNotification notification)
        {
            EditingEnded?.Invoke(this, EventArgs.Empty);
        }

        public void SelectText(NSObject sender)
        {
            CurrentEditor = new NSText { Value = StringValue, SelectedRange = new NSRange(0, StringValue.Length) };
        }

    }

    public class NSSearchField : NSTextField
    {
        protected internal NSSearchField(IntPtr handle) : base(handle)
        {
        }

        internal override NSCell CreateCell() => new NSSearchFieldCell();

        public new NSSearchFieldCell Cell
        {
            get => (NSSearchFieldCell)base.Cell;
            set => base.Cell = value;
        }
    }

    public class NSSlider : NSControl
    {
        public NSSlider()
        {
        }

        protected internal NSSlider(IntPtr handle) : base(handle)
        {
        }

        protected internal NSSlider(NativeHandle handle) : base(handle)
        {
        }

        internal override NSCell CreateCell() => new NSSliderCell();

        public new NSSliderCell Cell
        {
            get => (NSSliderCell)base.Cell;
            set => base.Cell = value;
        }

        public double MinValue { get => Cell.MinValue; set => Cell.MinValue = value; }

        public double MaxValue { get => Cell.MaxValue; set => Cell.MaxValue = value; }

        public override string StringValue
        {
            get => Cell.DoubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The value is not limited to MinValue and MaxValue, unlike AppKit, which clamps a
            // slider's value to its range; text that does not parse gives 0.
            set => Cell.DoubleValue = double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
        }

        public bool Continuous { get; set; }

        public bool AllowsTickMarkValuesOnly { get; set; }

        public nint TickMarksCount { get; set; }

        public NSTickMarkPosition TickMarkPosition { get; set; }

        public NSFocusRingType FocusRingType { get; set; }
    }

    public class NSPopUpButton : NSButton
    {
        readonly NSMenu _menu = new NSMenu();
        NSMenuItem _selected;

        public NSPopUpButton()
        {
        }

        public NSPopUpButton(CGRect buttonFrame, bool pullsDown) : base(buttonFrame)
        {
            PullsDown = pullsDown;
        }

        protected internal NSPopUpButton(IntPtr handle) : base(handle)
        {
        }

        protected internal NSPopUpButton(NativeHandle handle) : base(handle)
        {
        }

        public NSPopUpButton(NSCoder coder) : base(coder)
        {
        }

        internal override NSCell CreateCell() => new NSPopUpButtonCell();

        public new NSPopUpButtonCell Cell
        {
            get => (NSPopUpButtonCell)base.Cell;
            set => base.Cell = value;
        }

        public bool PullsDown { get; set; }

        public NSMenu Menu => _menu;

        public nint ItemCount => _menu.Items.Length;

        public NSMenuItem[] Items() => _menu.Items;

        public NSMenuItem LastItem => _menu.Items.LastOrDefault();

        /// <summary>
        /// With no selection, or a selected item that has been removed, this gives the first item,
        /// so SelectItem(null) or SelectItem(-1) never leave the button empty, unlike AppKit, where
        /// they clear the selection.
        /// </summary>
        public NSMenuItem SelectedItem => _selected != null && _menu.Items.Contains(_selected) ? _selected : _menu.Items.FirstOrDefault();

        public nint IndexOfSelectedItem => SelectedItem == null ? -1 : Array.IndexOf(_menu.Items, SelectedItem);

        public string TitleOfSelectedItem => SelectedItem?.Title;

        public void AddItem(string title)
        {
            _menu.AddItem(new NSMenuItem(title));
        }

        // As AppKit: an item with the same title is removed first.
        public void InsertItem(string title, nint index)
        {
            _menu.RemoveItem(ItemWithTitle(title));
            _menu.InsertItem(new NSMenuItem(title), index);
        }

        public void RemoveAllItems()
        {
            _menu.RemoveAllItems();
            _selected = null;
        }

        public NSMenuItem ItemAtIndex(nint index) => index >= 0 && index < _menu.Items.Length ? _menu.Items[index] : null;

        public NSMenuItem ItemWithTitle(string title) => _menu.Items.FirstOrDefault(i => i.Title == title);

        public void SelectItem(NSMenuItem item)
        {
            _selected = item;
        }

        public void SelectItem(string title)
        {
            _selected = ItemWithTitle(title);
        }

        public void SelectItem(nint index)
        {
            _selected = ItemAtIndex(index);
        }

        public bool SelectItemWithTag(nint tag)
        {
            _selected = _menu.Items.FirstOrDefault(i => i.Tag == tag);
            return _selected != null;
        }
    }

    public class NSImageView : NSControl
    {
        public NSImageView()
        {
        }

        public NSImageView(CGRect frameRect) : base(frameRect)
        {
        }

        protected internal NSImageView(IntPtr handle) : base(handle)
        {
        }

        protected internal NSImageView(NativeHandle handle) : base(handle)
        {
        }

        public NSImageView(NSCoder coder) : base(coder)
        {
        }

        public NSImage Image { get; set; }

        public NSImageScale ImageScaling { get; set; }

        public NSImageAlignment ImageAlignment { get; set; }

        public virtual void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
        }
    }

    public class NSProgressIndicator : NSView
    {
        protected internal NSProgressIndicator(IntPtr handle) : base(handle)
        {
        }

        public double MinValue { get; set; }

        public double MaxValue { get; set; } = 100;

        public double DoubleValue { get; set; }

        public bool Indeterminate { get; set; } = true;

        public bool UsesThreadedAnimation { get; set; }

        public bool IsDisplayedWhenStopped { get; set; } = true;

        public void StartAnimation(NSObject sender)
        {
        }

        public void StopAnimation(NSObject sender)
        {
        }
    }

    public enum NSBoxType : ulong
    {
        NSBoxSeparator = 2,
        NSBoxCustom = 4,
        Separator = 2,
        Custom = 4
    }

    public enum NSBorderType : ulong
    {
        NoBorder = 0,
        LineBorder = 1
    }

    public enum NSTitlePosition : ulong
    {
        NoTitle = 0,
        NSNoTitle = 0
    }

    public class NSBox : NSView
    {
        public NSBox()
        {
        }

        public NSBox(CGRect frameRect) : base(frameRect)
        {
        }

        protected internal NSBox(IntPtr handle) : base(handle)
        {
        }

        protected internal NSBox(NativeHandle handle) : base(handle)
        {
        }

        public NSBox(NSCoder coder) : base(coder)
        {
        }

        public NSBoxType BoxType { get; set; }

        public NSBorderType BorderType { get; set; }

        public NSColor BorderColor { get; set; }

        public NSColor FillColor { get; set; }

        public NFloat BorderWidth { get; set; }

        public NFloat CornerRadius { get; set; }

        public CGSize ContentViewMargins { get; set; }

        public NSTitlePosition TitlePosition { get; set; }
    }

    public enum NSStackViewDistribution : long
    {
        Fill = 0
    }

    public class NSStackView : NSView
    {
        public NSStackView()
        {
        }

        protected internal NSStackView(IntPtr handle) : base(handle)
        {
        }

        public NSUserInterfaceLayoutOrientation Orientation { get; set; }

        public NSLayoutAttribute Alignment { get; set; }

        public NSStackViewDistribution Distribution { get; set; }

        public NFloat Spacing { get; set; }

        public void AddArrangedSubview(NSView view)
        {
            // Only adds the view as a subview, unlike AppKit, which also puts it in the stack's
            // arranged views and lays it out.
            AddSubview(view);
        }
    }

    public class NSGridView : NSView
    {
        protected internal NSGridView(IntPtr handle) : base(handle)
        {
        }
    }

    public enum NSScrollElasticity : long
    {
        None = 1
    }

    public enum NSScrollerStyle : long
    {
        Overlay = 1
    }

    public class NSClipView : NSView
    {
        public NSView DocumentView { get; set; }

        public CGRect DocumentRect => DocumentView?.Frame ?? CGRect.Empty;

        public void ScrollToPoint(CGPoint newOrigin)
        {
            // Moves the clip view's own frame, unlike AppKit, which changes the clip view's bounds
            // origin and leaves its frame alone.
            Frame = new CGRect(newOrigin, Frame.Size);
        }
    }

    public class NSScrollView : NSView
    {
        public NSScrollView()
        {
        }

        protected internal NSScrollView(IntPtr handle) : base(handle)
        {
        }

        protected internal NSScrollView(NativeHandle handle) : base(handle)
        {
        }

        public NSClipView ContentView { get; set; } = new NSClipView();

        public NSView DocumentView
        {
            get => ContentView.DocumentView;
            set => ContentView.DocumentView = value;
        }

        /// <summary>
        /// The whole frame size, unlike AppKit, which leaves out the space taken by scrollers and
        /// border.
        /// </summary>
        public CGSize ContentSize => Frame.Size;

        public bool HasVerticalScroller { get; set; }

        public bool HasHorizontalScroller { get; set; }

        public bool AutohidesScrollers { get; set; }

        public bool DrawsBackground { get; set; } = true;

        public bool ScrollsDynamically { get; set; } = true;

        public NSBorderType BorderType { get; set; }

        public NSScrollElasticity HorizontalScrollElasticity { get; set; }

        public NSScrollerStyle ScrollerStyle { get; set; }

        public void ReflectScrolledClipView(NSClipView cView)
        {
        }
    }

    public class NSText : NSView
    {
        public NSText()
        {
        }

        public NSText(CGRect frameRect) : base(frameRect)
        {
        }

        protected internal NSText(IntPtr handle) : base(handle)
        {
        }

        string _value = string.Empty;

        public virtual string Value
        {
            get => _value;
            set => _value = value ?? string.Empty;
        }

        public NSRange SelectedRange { get; set; }
    }

    public class NSTextContainer : NSObject
    {
        public CGSize ContainerSize { get; set; }

        public bool WidthTracksTextView { get; set; }
    }

    public class NSTextStorage : NSMutableAttributedString
    {

        public void BeginEditing()
        {
        }

        public void EndEditing()
        {
        }
    }

    public class NSTextView : NSText
    {
        readonly NSTextStorage _storage = new NSTextStorage();

        public NSTextView()
        {
        }

        public NSTextView(CGRect frameRect) : base(frameRect)
        {
        }

        protected internal NSTextView(IntPtr handle) : base(handle)
        {
        }

        public NSTextStorage TextStorage => _storage;

        public override string Value
        {
            get => _storage.Value;
            set => _storage.Replace(new NSRange(0, _storage.Length), new NSAttributedString(value ?? string.Empty));
        }

        public NSTextContainer TextContainer { get; } = new NSTextContainer();

        public CGSize TextContainerInset { get; set; }

        public bool Editable { get; set; } = true;

        public bool Selectable { get; set; } = true;

        public bool HorizontallyResizable { get; set; }

        public bool VerticallyResizable { get; set; } = true;
    }
}
