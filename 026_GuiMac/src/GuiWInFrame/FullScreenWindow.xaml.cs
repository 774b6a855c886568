/*
 * Lets the user drag out a rectangle with the left mouse button and hands it to the owning toolbar
 * window. Pressing records the anchor point and shows a borderless, half-transparent light-gray
 * window as the selection box. Moving resizes the box so it spans from the anchor to the pointer,
 * whichever way the drag goes. Releasing closes the box and reports the rectangle. The dragging
 * flag ties the three handlers together, so moves and releases without a preceding left press are
 * ignored; all points come from GetPosition relative to this window.
 */
using Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GuiWInFrame
{
    /// <summary>
    /// Interaction logic for FullScreenWindow.xaml
    /// </summary>
    public partial class FullScreenWindow : Window
    {
        private readonly ILog log;
        /// <summary>
        /// Holds null when the supplied window is not a ToolbarWindow, because the constructor
        /// converts it with "as".
        /// </summary>
        private ToolbarWindow parent;
        private Window selectBox;

        private bool dragging;

        /// <summary>
        /// firstX/firstY is the anchor set on press, secondX/secondY the latest pointer position,
        /// startX/startY the top-left corner of the normalised rectangle, and width/height its
        /// non-negative size.
        /// </summary>
        private double firstX;
        private double firstY;
        private double secondX;
        private double secondY;
        private double startX;
        private double startY;
        private double width;
        private double height;

        public FullScreenWindow(ILog log, Window parent)
        {

            InitializeComponent();

            this.parent = parent as ToolbarWindow;

            this.log = log;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (e.ChangedButton == MouseButton.Left)
            {
                Point mousePosition = e.GetPosition(this);

                firstX = mousePosition.X;
                firstY = mousePosition.Y;
                startX = firstX;
                startY = firstY;
                // Resetting the size means a click without any movement reports a zero-size area
                // at the press point.
                width = 0;
                height = 0;

                // A fresh box window is created on every left press and closed on release.
                selectBox = new Window();
                selectBox.WindowStyle = WindowStyle.None;
                selectBox.Background = new SolidColorBrush(Colors.LightGray);
                selectBox.AllowsTransparency = true;
                selectBox.Opacity = 0.50;
                selectBox.ShowInTaskbar = false;

                selectBox.Left = mousePosition.X;
                selectBox.Top = mousePosition.Y;
                selectBox.Width = 1;
                selectBox.Height = 1;

                selectBox.Show();

                dragging = true;
            }
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (e.ChangedButton == MouseButton.Left && dragging)
            {

                dragging = false;

                selectBox.Close();

                // The area is passed top first, then left, then width and height.
                parent.ScreenReaderSelectedArea(startY, startX, width, height);
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {

            if (dragging)
            {

                Point mousePosition = e.GetPosition(this);

                secondX = mousePosition.X;
                secondY = mousePosition.Y;

                // Absolute differences plus the min-corner choice below let dragging work in any
                // direction. For example, a press at (100,50) and pointer at (40,80) give width
                // 60, height 30, startX 40 and startY 50.
                width = Math.Abs(firstX - secondX);
                height = Math.Abs(firstY - secondY);

                if (secondX < firstX)
                {
                    startX = secondX;
                }
                else
                {
                    startX = firstX;
                }

                if (secondY < firstY)
                {

                    startY = secondY;
                }
                else
                {
                    startY = firstY;
                }

                selectBox.Top = startY;
                selectBox.Left = startX;
                selectBox.Width = width;
                selectBox.Height = height;

                log.LogStandard(GetType(), $"y {startY}, x {startX}, h {height}, w {width}");
            }
        }
    }
}
