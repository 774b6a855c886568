/*
 * MvButton is a WPF button that shows a vector icon and swaps it among normal, highlighted,
 * selected, highlighted-and-selected and inactive variants. The constructor loads the variants
 * from application resources and recolors them, builds the icon-and-title content, then shows the
 * Off image. Each state setter and the mouse handlers update the flags that SetImage reads, and
 * SetImage copies the matching variant's Source into the one displayed Image. The inactive and
 * selected variants are made by collecting the pens and brushes of the icon's DrawingGroup and
 * attaching recolored brushes through RelativeBrushes. Hovering for one second raises
 * ReadButtonText with the title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Shared;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GuiWInFrame.Controls;
using RelativeBrushes;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Media.TextFormatting;
using Util;

namespace GuiWInFrame.Controls
{
    /// <summary>
    /// Only Button, Menu, Scale and Size get icons in InitImages; Sub and Profile start with empty
    /// images until SetProfileImage supplies a resource.
    /// </summary>
    public enum ButtonType
    {
        Button,
        Menu,
        Scale,
        Size,
        Sub,
        Profile
    }
    public class MvButton : Button
    {
        /// <summary>
        /// Holds the whole value last passed to SetState, including any bits other than On and Off.
        /// </summary>
        public BState BState { get; private set; }

        /// <summary>
        /// Derived in SetState: if both On and Off bits are set, On wins because it is tested
        /// second; if neither is set, the previous value is kept.
        /// </summary>
        public bool OnOff { get; private set; }
        /// <summary>
        /// SetImage replaces its Source with one of the five variant Images below; it is the only
        /// Image placed in the content panel.
        /// </summary>
        private Image img = new Image();     // Displayed image
        private TextBlock textBlock = new TextBlock();
        private StackPanel stackPnl = new StackPanel();
        private bool Active = true;
        private readonly BName id;
        private readonly string title;
        private readonly string primaryImage;
        /// <summary>
        /// The variant Images are never shown themselves: they hold a Source for SetImage to copy
        /// and carry the brushes attached by MakeImageInactive or MakeImageSelected.
        /// </summary>
        private Image imageNormal = new Image();        // Normal image
        private Image imageHighlighted = new Image();   // Mouse-over
        private Image imageSelected = new Image();             // Checked
        private Image imageHighlightedAndSelected = new Image();
        private Image imageInactive = new Image();
        private ButtonType type;
        private System.Windows.Media.ImageSource icon;
        private System.Windows.Media.ImageSource iconHighlighted;
        private System.Windows.Media.ImageSource iconSelected;
        private System.Windows.Media.ImageSource iconHighlightedAndSelected;
        private System.Windows.Media.ImageSource iconInactive;
        private string selectedImage = null;
        /// <summary>
        /// Base height in device-independent units; InitButton adds 20 to it when the title is
        /// shown and uses it as the minimum width.
        /// </summary>
        private double size = 40;
        /// <summary>
        /// Disabled and Active both feed IsClickable; either one can make the button show its
        /// inactive image.
        /// </summary>
        private bool Disabled = false;
        private bool Highlight = false;
        private System.Windows.Media.Color backgroundColor = System.Windows.Media.Colors.White;
        private bool showTitle;
        public Image Img { get { return img; } }

        /// <summary>
        /// Raised from the Elapsed handler of a System.Timers.Timer, so handlers run on a
        /// thread-pool thread and not on the UI thread.
        /// </summary>
        public event EventHandler<String> ReadButtonText;
        /// <summary>
        /// InitImages must run before InitButton, because InitButton calls SetImage, which reads
        /// the variant Sources. SetState(Off) then shows the normal image. The timer is one-shot
        /// (AutoReset false), so each hover raises ReadButtonText at most once.
        /// </summary>
        public MvButton(BName id, string title, string primaryImage, ButtonType type, string selectedImage = null)
        {
            this.id = id;
            this.title = title;
            this.primaryImage = primaryImage;
            this.type = type;
            this.selectedImage = selectedImage;
            InitImages();
            InitButton();
            SetState(BState.Off);
            Active = true;
            Highlight = false;
            _readTimer = new System.Timers.Timer { Enabled = false, Interval = 1000, AutoReset = false };
            _readTimer.Elapsed += _readTimer_Elapsed;
        }

        private void _readTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ReadButtonText?.Invoke(this, Title);
        }

        public void SetVisibility(Visibility visibility)
        {
            Visibility = visibility;
        }

        /// <summary>
        /// Example: passing On combined with Off leaves OnOff true, stores the combined value in
        /// BState and redraws. This touches the Image directly without the dispatcher, so it must
        /// be called on the UI thread.
        /// </summary>
        public void SetState(BState state)
        {
            if ((state & BState.Off) == BState.Off)
            {
                OnOff = false;
            }
            if ((state & BState.On) == BState.On)
            {
                OnOff = true;
            }
            BState = state;
            SetImage();
        }


        public void SetActive(bool active)
        {
            Active = active;
            ApplyStyle();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the UI thread, so SetActive and Disable may be
        /// called from other threads. Both style keys must exist in reachable resources, because
        /// FindResource throws when a key is missing.
        /// </summary>
        private void ApplyStyle()
        {
            Dispatcher.Invoke(() =>
            {
                if (IsClickable())
                {
                    Style = FindResource("ButtonStyleDefault") as Style;
                }
                else
                {
                    Style = FindResource("ButtonStyleNoHover") as Style;
                }
                SetImage();
            });           
        }

        public void Disable(bool disable)
        {
            Disabled = disable;
            ApplyStyle();
        }

        /// <summary>
        /// True only when Active is set and Disabled is clear; a disabled button stays unclickable
        /// even while Active.
        /// </summary>
        public bool IsClickable()
        {
            return Active && !Disabled;
        }
      
        public void SetHightlight(bool highlight)
        {
            Highlight = highlight;
            SetImage();
        }

        /// <summary>
        /// Background and BorderBrush get the same color so the border blends into the fill.
        /// InitButton also reapplies this color each time it rebuilds.
        /// </summary>
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { 
                backgroundColor = value; 
                this.Background = new SolidColorBrush(backgroundColor);
                this.BorderBrush = new SolidColorBrush(backgroundColor);
            }
            
        }

        /// <summary>
        /// The setter rebuilds the whole content, so the height and width are recomputed for the
        /// title.
        /// </summary>
        public bool ShowTitle
        {
            get { return showTitle; }
            set
            {
                showTitle = value;
                InitButton();
            }
        }
        /// <summary>
        /// Changing it rebuilds the content through InitButton; the new value sets the height and
        /// the minimum width.
        /// </summary>
        public double Size
        {
            get { return size; }
            set
            {
                this.size = value;
                InitButton();
            }
        }

        public string Title
        {
            get { return title; }
        }

        private System.Timers.Timer _readTimer;
        /// <summary>
        /// Each variant first loads the same primaryImage resource. The selected pair is tinted one
        /// fixed color, and the inactive one is dimmed. primaryImage must name a DrawingImage whose
        /// Drawing is a DrawingGroup, because the recolor methods cast to those types and then
        /// dereference the result.
        /// </summary>
        private void InitImages()
        {
            switch (type)
            {
                case ButtonType.Button:
                case ButtonType.Menu:
                case ButtonType.Scale:
                case ButtonType.Size:
                    icon = Application.Current.FindResource(primaryImage) as System.Windows.Media.ImageSource;
                    iconHighlighted = Application.Current.FindResource(primaryImage) as System.Windows.Media.ImageSource;
                    iconInactive = Application.Current.FindResource(primaryImage) as System.Windows.Media.ImageSource;
                    iconHighlightedAndSelected = Application.Current.FindResource(primaryImage) as System.Windows.Media.ImageSource;
                    iconSelected = Application.Current.FindResource(primaryImage) as System.Windows.Media.ImageSource;
                    imageNormal.Source = icon;
                    imageHighlighted.Source = iconHighlighted;
                    imageSelected.Source = iconSelected;
                    imageHighlightedAndSelected.Source = iconHighlightedAndSelected;
                    imageInactive.Source = iconInactive;
                    MakeImageInactive(imageInactive);
                    MakeImageSelected(imageSelected, (Color)ColorConverter.ConvertFromString("#106EBE"));
                    MakeImageSelected(imageHighlightedAndSelected, (Color)ColorConverter.ConvertFromString("#106EBE"));
                    // A separate selectedImage replaces only the Sources of the two selected
                    // variants. The tint brushes attached just above stay on those Image objects.
                    if (!string.IsNullOrEmpty(selectedImage))
                    {
                        iconSelected = Application.Current.FindResource(selectedImage) as System.Windows.Media.ImageSource;
                        iconHighlightedAndSelected = iconSelected;
                        imageSelected.Source = iconSelected;
                        iconHighlightedAndSelected = iconSelected;
                        imageHighlightedAndSelected.Source = iconHighlightedAndSelected;
                    }
                    break;
                case ButtonType.Sub:
                case ButtonType.Profile:
                    break;
            }
        }

        /// <summary>
        /// Clearing the panel first lets ShowTitle and Size call this again without adding img or
        /// the title twice.
        /// </summary>
        private void InitButton()
        {

            stackPnl.Children.Clear();
            Height = size;
            VerticalAlignment = VerticalAlignment.Stretch;
            SetImage();
            img.Height = 20;
            Padding = new Thickness(8, 2, 8, 2);
            stackPnl.Orientation = Orientation.Vertical;
            stackPnl.Margin = new Thickness(0);
            stackPnl.Children.Add(img);

            // The text is measured with unlimited width at a height of 20 and then arranged, so
            // ActualWidth holds its natural width. Width is that width plus 8, but never below
            // Size. Example: with Size 40, text 25 wide gives 33, so Width becomes 40; text 60
            // wide gives 68.
            if (ShowTitle)
            {
                Height = Height + 20;
                textBlock.Height = 20;
                textBlock.TextAlignment = TextAlignment.Center;
                textBlock.Text = title;
                textBlock.Margin = new Thickness(0);
                textBlock.Measure(new Size(double.PositiveInfinity, 20));
                textBlock.Arrange(new Rect(textBlock.DesiredSize));
                this.Width = textBlock.ActualWidth + 8;
                if (this.Width < this.Size)
                {
                    this.Width = this.Size;
                }
                textBlock.Padding = new Thickness(4, 0, 4, 0);
                stackPnl.Children.Add(textBlock);
            }
            
            Background = new SolidColorBrush(backgroundColor);
            BorderBrush = new SolidColorBrush(backgroundColor);
            ToolTip = title;
            Content = stackPnl;
        }

        public BName Id()
        {
            return id;
        }

        public ButtonType Type()
        {
            return type;
        }
        
        /// <summary>
        /// Starts the one-second countdown to ReadButtonText. Leaving earlier stops it, and the
        /// next enter starts a new full interval.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _readTimer.Start();
            base.OnMouseEnter(e);
           
            Highlight = true;
            SetImage();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _readTimer.Stop();
            base.OnMouseLeave(e);
            Highlight = false;
            SetImage();        
        }

        /// <summary>
        /// Draws mainImage and then overlay into the same 75 by 75 square at 96 DPI, so the overlay
        /// is painted on top. Both are scaled to fill the square.
        /// </summary>
        private ImageSource MergeImages(BitmapImage mainImage, BitmapImage overlay)
        {
            RenderTargetBitmap bmp = new RenderTargetBitmap(75, 75, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(mainImage, new Rect(new Point(0, 0), new Size(75, 75)));
                drawingContext.DrawImage(overlay, new Rect(new Point(0, 0), new Size(75, 75)));
            }
            bmp.Render(drawingVisual);
      
            return bmp;
        }

        /// <summary>
        /// Clickability is tested first, so a disabled or inactive button shows the inactive image
        /// whatever OnOff and Highlight are. Otherwise OnOff picks the selected or unselected pair,
        /// and Highlight picks the hover member. Example: clickable, On and hovered gives
        /// imageHighlightedAndSelected.
        /// </summary>
        private void SetImage()
        {
            if (!IsClickable())
            {
                img.Source = imageInactive.Source;
            } else if (OnOff)
                {
                    if (Highlight)
                    {
                        img.Source = imageHighlightedAndSelected.Source;
                    }
                    else
                    {
                        img.Source = imageSelected.Source;
                    }
                }
                else
                {
                    if (Highlight)
                    {
                        img.Source = imageHighlighted.Source;
                    }
                    else
                    {
                        img.Source = imageNormal.Source;
                    }
                }       
        }

        /// <summary>
        /// All five variants take this one resource. imageInactive is replaced by a new Image, so
        /// it starts without brushes before MakeImageInactive attaches fresh ones.
        /// MakeImageSelected is not called here, so the selected variants keep whatever brushes
        /// were attached to them earlier.
        /// </summary>
        public void SetProfileImage(string image)
        {
            icon = Application.Current.FindResource(image) as System.Windows.Media.ImageSource;
            iconHighlighted = Application.Current.FindResource(image) as System.Windows.Media.ImageSource;
            iconInactive = Application.Current.FindResource(image) as System.Windows.Media.ImageSource;
            iconHighlightedAndSelected = Application.Current.FindResource(image) as System.Windows.Media.ImageSource;
            iconSelected = Application.Current.FindResource(image) as System.Windows.Media.ImageSource;
            imageNormal.Source = icon;
            imageHighlighted.Source = iconHighlighted;
            imageInactive = new Image();
            imageInactive.Source = iconInactive;
            imageHighlightedAndSelected.Source = iconHighlightedAndSelected;
            imageSelected.Source = iconSelected;
            MakeImageInactive(imageInactive);
            SetImage();
        }

        /// <summary>
        /// Every new brush has the same color. If the icon has any pens, one brush is made per pen
        /// and the fills are ignored; otherwise one brush is made per entry in the brush list,
        /// including null entries. So the count always matches the list that was used.
        /// </summary>
        private void MakeImageSelected(Image image, Color color)
        {
            
            BrushCollection brushCollection = new BrushCollection();
            List <Pen> myPens;
            List<SolidColorBrush> myBrushes;
            ExtractBrushes((image.Source as DrawingImage).Drawing as DrawingGroup, out myPens, out myBrushes);
            if (myPens.Count > 0)
            {
                foreach (Pen pe in myPens)
                {
                    SolidColorBrush experimentalBrush = new SolidColorBrush();
                    experimentalBrush.Color = color;
                    brushCollection.Add(experimentalBrush);
                }
            }
            else
            {
                foreach (SolidColorBrush brush in myBrushes)
                {
                    SolidColorBrush experimentalBrush = new SolidColorBrush();
                    experimentalBrush.Color = color;
                    brushCollection.Add(experimentalBrush);
                }
            }
            Props.SetContentBrushes(image, brushCollection);
        }

        /// <summary>
        /// Unlike MakeImageSelected, this keeps each part's own color and covers pens first, then
        /// fills. Each copy gets opacity 0.35, except pure white, which stays fully opaque.
        /// Example: a black pen becomes a black brush at 0.35.
        /// </summary>
        private void MakeImageInactive(Image image)
        {
      
            BrushCollection brushes = new RelativeBrushes.BrushCollection();
            List<System.Windows.Media.Pen> myPens;
            List<SolidColorBrush> myBrushes;
            ExtractBrushes((image.Source as DrawingImage).Drawing as System.Windows.Media.DrawingGroup, out myPens, out myBrushes);
            if (myPens.Count > 0)
            {
                foreach (System.Windows.Media.Pen pe in myPens)
                {
                    SolidColorBrush experimentalBrush = new SolidColorBrush();
                    // Each pen's brush must be a SolidColorBrush; any other kind gives null here,
                    // and reading Color from it then fails.
                    SolidColorBrush aBrush = pe.Brush as SolidColorBrush;
                    experimentalBrush.Color = aBrush.Color;
                    experimentalBrush.Opacity = 0.35;
                    if (experimentalBrush.Color == System.Windows.Media.Colors.White)
                    {
                        experimentalBrush.Opacity = 1.0;
                    }
                    brushes.Add(experimentalBrush);
                }
            }
            if (myBrushes.Count > 0)
            {
                foreach (SolidColorBrush brush in myBrushes)
                {
                    // The brush list can hold nulls for fills that are not SolidColorBrush; these
                    // are skipped and add no entry.
                    if (brush != null)
                    {
                        SolidColorBrush experimentalBrush = new SolidColorBrush();
                        experimentalBrush.Color = brush.Color;
                        experimentalBrush.Opacity = 0.35;
                        if (experimentalBrush.Color == System.Windows.Media.Colors.White)
                        {
                            experimentalBrush.Opacity = 1.0;
                        }
                        brushes.Add(experimentalBrush);
                    }
                }
            }      
            RelativeBrushes.Props.SetContentBrushes(image, brushes);
        }

        /// <summary>
        /// Walks the icon's drawing tree in child order, so list positions follow drawing order.
        /// Only top-level GeometryDrawings contribute pens.
        /// </summary>
        private static void ExtractBrushes(
        System.Windows.Media.DrawingGroup myDrawingGroup,
        out List<System.Windows.Media.Pen> myPens,
        out List<System.Windows.Media.SolidColorBrush> myBrushes)
        {
            List<System.Windows.Media.Pen> myPenList = new List<System.Windows.Media.Pen>();
            List<System.Windows.Media.SolidColorBrush> myBrushList =
                new List<System.Windows.Media.SolidColorBrush>();

            foreach (System.Windows.Media.Drawing drawing in myDrawingGroup.Children)
            {
                // A top-level GeometryDrawing adds its pen and its fill. A fill that is not a
                // SolidColorBrush is added as null by the cast.
                if (drawing is System.Windows.Media.GeometryDrawing)
                {
                    System.Windows.Media.GeometryDrawing myGeometryDrawing =
                        drawing as System.Windows.Media.GeometryDrawing;

                    System.Windows.Media.Pen myPen = myGeometryDrawing.Pen;
                    System.Windows.Media.Brush myBrush = myGeometryDrawing.Brush;

                    if (myPen != null)
                    {
                        myPenList.Add(myPen);
                    }

                    if (myBrush != null)
                    {
                        myBrushList.Add(myBrush as System.Windows.Media.SolidColorBrush);
                    }
                }
                else if (drawing is System.Windows.Media.DrawingGroup)
                {
                    // Inside a first-level group, only nested groups are descended.
                    // GeometryDrawings placed directly in that group are not collected.
                    foreach (System.Windows.Media.Drawing newDrawing in (drawing as System.Windows.Media.DrawingGroup).Children)
                    {
                        if (newDrawing is System.Windows.Media.DrawingGroup)
                        {
                            foreach (System.Windows.Media.Drawing newDrawing2 in (newDrawing as System.Windows.Media.DrawingGroup).Children)
                            {
                                // Children of the second-level group that are groups are searched
                                // one level further. At both of these depths only fills are taken,
                                // and a missing or non-solid fill is added as null.
                                System.Windows.Media.DrawingGroup newDrawingGroup = newDrawing2 as System.Windows.Media.DrawingGroup;
                                if (newDrawingGroup != null)
                                {
                                    foreach (System.Windows.Media.Drawing newDrawing3 in newDrawingGroup.Children)
                                    {
                                        System.Windows.Media.GeometryDrawing myGeometryDrawing = newDrawing3 as System.Windows.Media.GeometryDrawing;
                                        if (myGeometryDrawing != null)
                                        {
                                            System.Windows.Media.SolidColorBrush br = myGeometryDrawing.Brush as System.Windows.Media.SolidColorBrush;
                                            myBrushList.Add(br);
                                        }
                                    }
                                }
                                else
                                {
                                    System.Windows.Media.GeometryDrawing myGeometryDrawing = newDrawing2 as System.Windows.Media.GeometryDrawing;
                                    if (myGeometryDrawing != null)
                                    {
                                        System.Windows.Media.SolidColorBrush br = myGeometryDrawing.Brush as System.Windows.Media.SolidColorBrush;
                                        myBrushList.Add(br);
                                    }
                                }

                            }
                        }
                    }
                }
            }
            myPens = myPenList;
            myBrushes = myBrushList;
        }
    }
}
