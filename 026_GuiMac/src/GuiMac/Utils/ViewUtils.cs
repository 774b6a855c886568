/*
 * Static helpers for building AppKit layouts in code. They add a view with Auto Layout constraints
 * built from optional anchors and margins, replace or remove existing constraints, and stack view
 * controllers' views top-down inside a content view using frame arithmetic. They also build
 * buttons, button-and-switch rows, fixed-height image views and static labels. Further helpers
 * turn the selection state of a list into a checkbox state and swap button or image view images
 * between a blue-tinted and a grey variant. RemoveConstraints and SetTopConstraint expect the view
 * to already have a superview, while AddView inserts it before activating anything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;
using QuadeRex;

namespace GuiMac.Utils
{
    public static class ViewUtils
    {
        public static int DefaultButtonSize => State.DefaultButtonSize;
        
        /// <summary>
        /// Adds a view to a superview with the specified constraints.
        /// </summary>
        /// <param name="view">The view to add.</param>
        /// <param name="superview">The view to add the view to.</param>
        /// <param name="centerXAnchorTo">The view to center the view to horizontally.</param>
        /// <param name="centerYAnchorTo">The view to center the view to vertically.</param>
        /// <param name="topAnchorTo">The view to to anchor the top of the view to.</param>
        /// <param name="bottomAnchorTo">The view to to anchor the bottom of the view to.</param>
        /// <param name="leadingAnchorTo">The view to to anchor the leading of the view to.</param>
        /// <param name="trailingAnchorTo">The view to to anchor the trailing of the view to.</param>
        /// <param name="height">The height of the view.</param>
        /// <param name="width">The width of the view.</param>
        /// <param name="topMargin">The top margin of the view.</param>
        /// <param name="bottomMargin">The bottom margin of the view.</param>
        /// <param name="leadingMargin">The leading margin of the view.</param>
        /// <param name="leadingMinMargin">The leading min margin of the view.</param>
        /// <param name="trailingMargin">The trailing margin of the view.</param>
        /// <param name="trailingMinMargin">The trailing min margin of the view.</param>
        /// <param name="alignTop">Aligns the top edge of the view with the top edge of the anchor view instead of its bottom edge.</param>
        /// <param name="alignBottom">Aligns the bottom edge of the view with the bottom edge of the anchor view instead of its top edge.</param>
        /// <param name="alignLeading">Aligns the leading edge of the view with the leading edge of the anchor view instead of its trailing edge.</param>
        /// <param name="alignTrailing">Aligns the trailing edge of the view with the trailing edge of the anchor view instead of its leading edge.</param>
        public static void AddView(this NSView view, NSView superview,
            NSView centerXAnchorTo = null,
            NSView centerYAnchorTo = null,
            NSView topAnchorTo = null,
            NSView bottomAnchorTo = null,
            NSView leadingAnchorTo = null,
            NSView trailingAnchorTo = null,
            NFloat? height = null,
            NFloat? width = null,
            NFloat? topMargin = null,
            NFloat? bottomMargin = null,
            NFloat? leadingMargin = null,
            NFloat? leadingMinMargin = null,
            NFloat? trailingMargin = null,
            NFloat? trailingMinMargin = null,
            bool alignTop = false,
            bool alignBottom = false,
            bool alignLeading = false,
            bool alignTrailing = false)
        {
            // Disable autoresizing mask: If this property’s value is YES , then the system splits this view’s autoresizing mask constraints into a set of NSLayoutConstraint objects
            view.TranslatesAutoresizingMaskIntoConstraints = false;
            // The view joins the superview before any constraint is built, because constraints
            // between views need a shared ancestor to activate.
            superview.AddSubview(view);
            var constraints = new List<NSLayoutConstraint>();
            if (height != null)
            {
                constraints.Add(view.HeightAnchor.ConstraintEqualTo((NFloat)height));
            }

            if (width != null)
            {
                constraints.Add(view.WidthAnchor.ConstraintEqualTo((NFloat)width));
            }

            if (centerXAnchorTo != null)
            {
                constraints.Add(view.CenterXAnchor.ConstraintEqualTo(centerXAnchorTo.CenterXAnchor));
            }

            if (centerYAnchorTo != null)
            {
                constraints.Add(view.CenterYAnchor.ConstraintEqualTo(centerYAnchorTo.CenterYAnchor));
            }

            // With neither a margin nor an anchor view, no top constraint is made. With
            // topAnchorTo header and topMargin 8, the view's top sits 8 below the header's bottom,
            // or 8 below its top when alignTop is set.
            if (topMargin != null || topAnchorTo != null)
            {
                var top = topMargin ?? 0;
                constraints.Add(topAnchorTo != null
                    ? view.TopAnchor.ConstraintEqualTo(alignTop ? topAnchorTo.TopAnchor : topAnchorTo.BottomAnchor, top)
                    : view.TopAnchor.ConstraintEqualTo(superview.TopAnchor, top));
            }

            if (bottomMargin != null || bottomAnchorTo != null)
            {
                var bottom = bottomMargin ?? 0;
                // The margin is negated so a positive value moves the edge inward, e.g.
                // bottomMargin 8 places the bottom 8 above the superview's bottom.
                constraints.Add(bottomAnchorTo != null
                    ? view.BottomAnchor.ConstraintEqualTo(alignBottom ? bottomAnchorTo.BottomAnchor : bottomAnchorTo.TopAnchor, -bottom)
                    : view.BottomAnchor.ConstraintEqualTo(superview.BottomAnchor, -bottom));
            }

            // An anchor view given with only a min margin yields just the greater-or-equal
            // constraint below. Setting both leadingMargin and leadingMinMargin adds an equal and
            // a greater-or-equal constraint together.
            if (leadingMargin != null || (leadingAnchorTo != null && leadingMinMargin == null))
            {
                var leading = leadingMargin ?? 0;
                constraints.Add(leadingAnchorTo != null
                    ? view.LeadingAnchor.ConstraintEqualTo(alignLeading ? leadingAnchorTo.LeadingAnchor : leadingAnchorTo.TrailingAnchor, leading)
                    : view.LeadingAnchor.ConstraintEqualTo(superview.LeadingAnchor, leading));
            }

            if (leadingMinMargin != null)
            {
                var leading = leadingMinMargin ?? 0;
                constraints.Add(leadingAnchorTo != null
                    ? view.LeadingAnchor.ConstraintGreaterThanOrEqualTo(alignLeading ? leadingAnchorTo.LeadingAnchor : leadingAnchorTo.TrailingAnchor, leading)
                    : view.LeadingAnchor.ConstraintGreaterThanOrEqualTo(superview.LeadingAnchor, leading));
            }

            if (trailingMargin != null || (trailingAnchorTo != null && trailingMinMargin == null))
            {
                var trailing = trailingMargin ?? 0;
                // The trailing constant is negated like the bottom, so trailingMargin 8 keeps the
                // trailing edge 8 inside its anchor.
                constraints.Add(trailingAnchorTo != null
                    ? view.TrailingAnchor.ConstraintEqualTo(alignTrailing ? trailingAnchorTo.TrailingAnchor : trailingAnchorTo.LeadingAnchor, -trailing)
                    : view.TrailingAnchor.ConstraintEqualTo(superview.TrailingAnchor, -trailing));
            }

            if (trailingMinMargin != null)
            {
                var trailing = trailingMinMargin ?? 0;
                // Less-or-equal with a negated constant keeps the trailing edge at least the
                // margin away, while still letting it sit further in.
                constraints.Add(trailingAnchorTo != null
                    ? view.TrailingAnchor.ConstraintLessThanOrEqualTo(alignTrailing ? trailingAnchorTo.TrailingAnchor : trailingAnchorTo.LeadingAnchor, -trailing)
                    : view.TrailingAnchor.ConstraintLessThanOrEqualTo(superview.TrailingAnchor, -trailing));
            }

            // All collected constraints are activated together in one call. With no options set,
            // the view is only added and left unconstrained.
            NSLayoutConstraint.ActivateConstraints(constraints.ToArray());
        }

        public static void ChangeWidthConstraint(this NSView view, NFloat width)
        {
            // The superview is included because constraints are often stored there. With no
            // superview, only the view's own constraints are searched.
            var allConstraints = view.Constraints.Concat(view.Superview?.Constraints ?? System.Array.Empty<NSLayoutConstraint>()).ToList();
            // Only constant width constraints on this view match (SecondItem null). Widths tied to
            // another view stay active alongside the new one.
            var constraints = allConstraints.Where(c => c.FirstItem == view && c.FirstAttribute == NSLayoutAttribute.Width && c.SecondItem == null).ToList();
            foreach (var c in constraints)
            {
                c.Active = false;
            }

            view.WidthAnchor.ConstraintEqualTo(width).Active = true;
        }

        public static void RemoveConstraints(this NSView view, NSLayoutAttribute layoutAttribute)
        {
            // In the superview, a match on either side counts, so constraints from other views
            // anchored to this edge also go.
            foreach (var constraint in view.Superview.Constraints)
            {
                if ((constraint.FirstItem == view && constraint.FirstAttribute == layoutAttribute) ||
                    (constraint.SecondItem == view && constraint.SecondAttribute == layoutAttribute))
                {
                    constraint.Active = false;
                    view.Superview.RemoveConstraint(constraint);
                }
            }

            // Constraints held by the view itself are matched only where the view is the first
            // item.
            foreach (var constraint in view.Constraints)
            {
                if (constraint.FirstItem == view && constraint.FirstAttribute == layoutAttribute)
                {
                    constraint.Active = false;
                    view.RemoveConstraint(constraint);
                }
            }
        }

        public static void SetTopConstraint(NSView view, NSView otherView, int constant)
        {
            // Sets view.Top = otherView.Bottom + constant with multiplier 1, e.g. constant 12
            // leaves a 12-point gap below otherView.
            var topLayout = NSLayoutConstraint.Create(view,
                NSLayoutAttribute.Top,
                NSLayoutRelation.Equal,
                otherView,
                NSLayoutAttribute.Bottom,
                1, constant);
            topLayout.Active = true;
            view.Superview.AddConstraint(topLayout);
        }

        public static void BuildContentView<C>(NSView parentView, NSView contentView, List<C> itemViewControllers, float? viewHeight, float padding, System.Action<C> action = null) where C : NSViewController
        {
            // Top and bottom constants of parentView's constraints that touch contentView are
            // summed, and this extra height is added to the parent's frame.
            NFloat lastItemOffset = 0;
            foreach (var constraint in parentView.Constraints)
            {
                if (contentView == constraint.FirstItem || contentView == constraint.SecondItem)
                {
                    if (constraint.FirstAttribute is NSLayoutAttribute.Top or NSLayoutAttribute.Bottom)
                    {
                        lastItemOffset += constraint.Constant;
                    }
                }
            }

            var itemCount = itemViewControllers.Count;
            // Items span the content view's width minus 17 points.
            var contentWidth = (float)contentView.Frame.Width - 17f;
            NFloat contentHeight = 0;
            if (viewHeight != null)
            {
                contentHeight = (NFloat)(viewHeight.Value * itemCount);
            }
            else
            {
                foreach (var itemVc in itemViewControllers)
                {
                    contentHeight += itemVc.View.Frame.Height;
                }
            }

            // Padding comes before each item and after the last, so there are itemCount + 1 gaps.
            NFloat totalContentHeight = contentHeight + padding * (itemCount + 1);
            NFloat totalHeight = totalContentHeight + lastItemOffset;

            parentView.SetFrameSize(new CGSize((NFloat)contentWidth, totalHeight));

            var sumOfHeight = totalContentHeight;
            foreach (var itemVc in itemViewControllers)
            {
                var itemView = itemVc.View;
                contentView.AddSubview(itemView);
                var offsetX = (NFloat)0;
                var height = viewHeight ?? (float)itemView.Frame.Height;
                // Frames are filled from the top of the computed height downward, since AppKit
                // frame origins start at the bottom. With 3 items, viewHeight 50 and padding 10,
                // the total is 190 and the items land at y 130, 70 and 10.
                var offsetY = sumOfHeight - height - padding;
                itemView.Frame = new CGRect(offsetX, offsetY, contentWidth, height);
                sumOfHeight = offsetY;

                // The optional action runs per item after its view is added and framed.
                action?.Invoke(itemVc);
            }
        }

        public static void SetCheckBoxImage(this NSButton button, NSCellStateValue state)
        {
            // Mixed gets the tinted partial image, On gets the checked image, and any other state
            // gets the empty image.
            if (state == NSCellStateValue.Mixed)
            {
                button.Image = ImageUtils.ColorSignatureBlue(NSImage.ImageNamed("checkbox_partial"));
            }
            else if (state == NSCellStateValue.On)
            {
                button.Image = NSImage.ImageNamed("checkbox_checked");
            }
            else
            {
                button.Image = NSImage.ImageNamed("checkbox_empty");
            }
        }

        public static NSCellStateValue DetermineSelectedState<T>(List<T> objectList) 
        {
            bool containsTrue = false;
            bool containsFalse = false;

            foreach (var item in objectList)
            {
                // Items not implementing IHasSelectableItem are ignored, so an empty list, or one
                // with no selectable items, yields Off.
                if (item is IHasSelectableItem selectableItem)
                {
                    if (selectableItem.ItemIsSelected())
                    {
                        containsTrue = true;
                    }
                    else
                    {
                        containsFalse = true;
                    }
                }
                
                // Early exit if both are found
                if (containsTrue && containsFalse) break;
            }

            if (containsTrue && containsFalse) return NSCellStateValue.Mixed;
            if (containsTrue) return NSCellStateValue.On;
            return NSCellStateValue.Off;
        }

        public static void SetExpandedImage(NSButton button, bool expandedState)
        {
            button.Image = NSImage.ImageNamed(expandedState ? "chevron_up_thick" : "chevron_down");
        }

        public static TrackableButton CreateButton(string title, NSImage image, System.EventHandler action)
        {
            var button = new TrackableButton
            {
                Title = title,
                Image = ImageUtils.ResizeImage(image, new CGSize(20, 20)),
                ImagePosition = NSCellImagePosition.ImageLeft,
                Bordered = false,
                BezelStyle = NSBezelStyle.ShadowlessSquare,
                Font = NSFont.SystemFontOfSize(14),
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            // The button height is fixed at 30, and its horizontal compression resistance is set
            // to 750.
            button.SetContentCompressionResistancePriority(750, NSLayoutConstraintOrientation.Horizontal);
            button.HeightAnchor.ConstraintEqualTo(30).Active = true;
            // After the 20 by 20 resize, the image height is forced to 20 while its width is kept.
            button.Image.Size = new CGSize(button.Image.Size.Width, 20);
            button.Activated += action;
            return button;
        }

        /// <summary>
        /// Gets a button and switch view.
        /// </summary>
        /// <param name="title">The button's title.</param>
        /// <param name="image">The button's image.</param>
        /// <param name="initialSwitchState">The initial switch state.</param>
        /// <param name="buttonAction">The button's action.</param>
        /// <param name="switchAction">The switch's action.</param>
        public static ButtonSwitchView CreateButtonWithSwitch(string title, NSImage image, bool initialSwitchState, System.EventHandler buttonAction, System.EventHandler switchAction)
        {
            var button = CreateButton(title, image, buttonAction);

            var nsSwitch = new NSSwitch
            {
                State = initialSwitchState ? 1 : 0,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // Button and switch each keep their own handler, so tapping the label does not toggle
            // the switch.
            nsSwitch.Activated += switchAction;

            var switchView = new ButtonSwitchView(button, nsSwitch)
            {
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            // Button constraints
            button.LeadingAnchor.ConstraintEqualTo(switchView.LeadingAnchor).Active = true;
            // The button fills the container's height. The switch sits 8 points after it, centered
            // on it, and its trailing edge sets the container's right side, so the row width is
            // button + 8 + switch.
            button.TopAnchor.ConstraintEqualTo(switchView.TopAnchor).Active = true;
            button.BottomAnchor.ConstraintEqualTo(switchView.BottomAnchor).Active = true;

            // Switch constraints
            nsSwitch.LeadingAnchor.ConstraintEqualTo(button.TrailingAnchor, 8).Active = true;
            nsSwitch.CenterYAnchor.ConstraintEqualTo(button.CenterYAnchor).Active = true;
            nsSwitch.TrailingAnchor.ConstraintEqualTo(switchView.TrailingAnchor).Active = true;
            return switchView;
        }
        
        public static NSImageView CreateImageView(string filePath)
        {
            const float viewHeight = 200.0f;
            
            // A failed load returns null instead of a view, so callers must check.
            var image = ImageUtils.LoadImage(filePath);
            if (image != null)
            {
                var originalSize = image.Size;
                var originalAspectRatio = originalSize.Width / originalSize.Height;
                // Width follows the image's aspect ratio at a fixed height of 200, e.g. a 400 by
                // 300 image gives a width of about 266.7.
                var viewWidth = viewHeight * originalAspectRatio;
                var imageView = new NSImageView
                {
                    Image = image,
                    ImageScaling = NSImageScale.ProportionallyUpOrDown,
                    TranslatesAutoresizingMaskIntoConstraints = false
                };
                imageView.HeightAnchor.ConstraintEqualTo(viewHeight).Active = true;
                imageView.WidthAnchor.ConstraintEqualTo(viewWidth).Active = true;
                return imageView;
            }

            return null;
        }

        public static TrackableTextField CreateLabel(string text)
        {
            // A non-editable, non-selectable, borderless, transparent text field acts as a static
            // label. Autoresizing translation is left unchanged, and AddView turns it off when the
            // label is placed.
            var label = new TrackableTextField
            {
                StringValue = text,
                Font = NSFont.SystemFontOfSize(14),
                Editable = false,
                Bezeled = false,
                DrawsBackground = false,
                Selectable = false
            };

            return label;
        }


        public static void UpdateButtonState(this NSButton button, string image, bool state, bool forceHighlight)
        {
            button.State = state ? NSCellStateValue.On : NSCellStateValue.Off;
            // The image is highlighted when the button is on or when forceHighlight is set, so a
            // button can look active while its state is Off.
            var highlight = button.State == NSCellStateValue.On || forceHighlight;
            UpdateImageHighlight(button, image, highlight);
        }

        public static void UpdateImageHighlight(this NSButton view, string image, bool highlight)
        {
            // The named image is tinted with ImageUtils.ColorSignatureBlue when highlighted and
            // ImageUtils.ColorGrey otherwise.
            view.Image = highlight ? ImageUtils.ColorSignatureBlue(NSImage.ImageNamed(image)) : ImageUtils.ColorGrey(NSImage.ImageNamed(image));
        }
        
        public static void UpdateImageHighlight(this NSImageView view, string image, bool highlight)
        {
            // Loads the image by name and delegates to the NSImage overload.
            UpdateImageHighlight(view, NSImage.ImageNamed(image), highlight);
        }
               
        public static void UpdateImageHighlight(this NSImageView view, NSImage image, bool highlight)
        {
            view.Image = highlight ? ImageUtils.ColorSignatureBlue(image) : ImageUtils.ColorGrey(image);
        }
    }
}
