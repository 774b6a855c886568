/*
 * Builds the terms menu's options popover: a read-tooltips button paired with a switch, and a
 * Clear Selected button with a red reset icon. Both the button and the switch report the switch's
 * resulting state through ToggleReadTooltipsEvent. The clear button re-raises its click as
 * ClearSelectedTermsEvent.
 */
using System;
using AppKit;
using Foundation;
using GuiMac.Utils;

namespace GuiMac.SettingsDialog.Terms
{
    public class TermsMenuOptionsPopoverViewController : NSViewController
    {
        /// <summary>
        /// Held so the button handler can flip it and both handlers can read it; state 1 means on.
        /// </summary>
        private readonly NSSwitch _toggleReadTooltipsSwitch;

        public event EventHandler<bool> ToggleReadTooltipsEvent;
        public event EventHandler ClearSelectedTermsEvent;

        public TermsMenuOptionsPopoverViewController(TermsMenuViewController termsMenu, bool readTooltipsState)
        {
            var contentStackView = PopoverViewUtils.CreateStackView(false);
            var result = ViewUtils.CreateButtonWithSwitch(Resources.ReadToolTips, NSImage.ImageNamed("tooltips"),
                readTooltipsState, OnToggleReadTooltipsButtonEvent, OnToggleReadTooltipsSwitchEvent);
            _toggleReadTooltipsSwitch = result.Switch;
            var clearButton = ViewUtils.CreateButton(Resources.translateClearSelected, NSImage.ImageNamed("reset").ColorRed(), OnClearEvent);
            result.Button.ReadTextEvent += termsMenu.HandleReadTextEvent;
            clearButton.ReadTextEvent += termsMenu.HandleReadTextEvent;
            contentStackView.AddArrangedSubview(result);
            contentStackView.AddArrangedSubview(clearButton);
            View = PopoverViewUtils.CreateContentView(contentStackView, false);
            View.LayoutSubtreeIfNeeded();
            PreferredContentSize = contentStackView.FittingSize;
        }

        private void OnToggleReadTooltipsButtonEvent(object sender, EventArgs e)
        {
            // Clicking the button does not change the switch, so it is flipped here first: state 0
            // becomes 1 and the event reports true.
            _toggleReadTooltipsSwitch.State = _toggleReadTooltipsSwitch.State == 1 ? 0 : 1;
            ToggleReadTooltipsEvent(sender, _toggleReadTooltipsSwitch.State == 1);
        }

        private void OnToggleReadTooltipsSwitchEvent(object sender, EventArgs e)
        {
            // The switch has already changed its own state when clicked, so this only reports it.
            ToggleReadTooltipsEvent(sender, (_toggleReadTooltipsSwitch.State == 1));
        }

        private void OnClearEvent(object sender, EventArgs e) => ClearSelectedTermsEvent(sender, e);
    }
}
