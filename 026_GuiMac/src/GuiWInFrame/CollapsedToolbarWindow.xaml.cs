/*
 * Code-behind for a small collapsed toolbar window that the user can drag with the left button and
 * that asks its parent ToolbarWindow to expand on a plain click. Pressing on the image records the
 * window position, and if the position is unchanged at button-up, the press counts as a click
 * rather than a drag.
 */
using System.Windows;
using System.Windows.Input;
using Shared;

namespace GuiWInFrame
{
    /// <summary>
    /// Interaction logic for CollapsedToolbarWindow.xaml 
    /// </summary>
    public partial class CollapsedToolbarWindow : Window
    {
        private readonly ILog? _log;
        private readonly ToolbarWindow? _parent;
        private Point _mouseDownPosition;

        public CollapsedToolbarWindow(ILog? log, ToolbarWindow? parent)
        {
            _log = log;
            _parent = parent;
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var left = Mouse.LeftButton == MouseButtonState.Pressed;
            if (e.ChangedButton == MouseButton.Left && left)
                DragMove();
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var mouseUpPosition = new Point(Left, Top);
            // The positions are compared exactly, so any movement cancels expanding, and the
            // parent must be non-null whenever a click happens.
            if (_mouseDownPosition == mouseUpPosition) _parent!.Expand();
        }

        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDownPosition = new Point(Left, Top);
        }
    }
}
