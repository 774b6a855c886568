/*
 * Drives the accessibility-permission prompt. Each time the view appears it fills every label and
 * button from localized resources and sets the window title. The settings button opens the
 * Accessibility privacy pane of System Settings and starts a one-shot 500 ms timer. Each tick
 * checks whether the process is now trusted: if so it ends the modal session, otherwise it re-arms
 * the timer, so the check repeats until permission is granted. The quit button terminates the app,
 * and the help button opens a localized help URL.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GuiMac
{
    [Register("AccessibilityViewController")]
    public class AccessibilityViewController : NSViewController
    {
        /// <summary>
        /// Shared by SettingsButton, which configures and starts it, and Timer_Elapsed, which stops
        /// or restarts it; the one instance lives as long as the controller.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();
        public AccessibilityViewController(NativeHandle handle) : base(handle)
        {
            // Note: this .ctor should not contain any initialization logic.
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Texts are set on every appearance, so a language change between showings is picked
            // up.
            RetranslatedGui();
            View.Window.Title = Resources.CdOrdLabel;
        }

        void RetranslatedGui()
        {
            LabelHeading.StringValue = Resources.AccessibilityHeading;
            LabelSubHeading.StringValue = Resources.AccessibilitySubHeading;
            LabelStep1.StringValue = Resources.AccessibilityStep1;
            LabelStep2.StringValue = Resources.AccessibilityStep2;
            LabelStep3.StringValue = Resources.AccessibilityStep3;
            LabelStep4.StringValue = Resources.AccessibilityStep4;
            accessibillityTerminateCDORDbtn.Title = Resources.CancelButton;
            accessibillitySystemSettingsBtn.Title = Resources.AccessibilityButton;
            HelpButtonInfo.Title = Resources.AccessibilityMoreInfo;
        }

        /// <summary>
        /// Runs after each 500 ms interval. Because AutoReset is false the timer fires once per
        /// Start, so the else branch restarts it to keep polling.
        /// </summary>
        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Native.IsProcessTrusted())
            {
                timer.Stop();
                // Ends the modal session the prompt runs in, returning control to the code that
                // opened it.
                NSApplication.SharedApplication.AbortModal();
            }
            else
            {
                timer.Start();
            }
        }


        [Action("QuitButton:")]
        async void QuitButton(NSObject sender)
        {
            await AppDelegate.TerminateAsync();
        }

        [Action("SettingsButton:")]
        void SettingsButton(NSObject sender)
        {
            // Drops the window to normal level so the System Settings window opened next can come
            // in front of it.
            View.Window.Level = NSWindowLevel.Normal;
            NSUrl url = new NSUrl("x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility");
            NSWorkspace.SharedWorkspace.OpenUrl(url);
            timer.Interval = 500;
            timer.AutoReset = false;
            timer.Start();
            // Removing the handler before adding it keeps exactly one handler attached even if the
            // button is pressed several times.
            timer.Elapsed -= Timer_Elapsed;
            timer.Elapsed += Timer_Elapsed;
        }

        [Action("SupportButton:")]
        void SupportButton(NSObject sender)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(Resources.AccessibilityUrl));
        }

        [Outlet]
        AppKit.NSTextField accessibillityLabel { get; set; }

        [Outlet]
        AppKit.NSButton accessibillitySystemSettingsBtn { get; set; }

        [Outlet]
        AppKit.NSButton accessibillityTerminateCDORDbtn { get; set; }

        [Outlet]
        AppKit.NSButton HelpButtonInfo { get; set; }

        [Outlet]
        AppKit.NSTextField LabelHeading { get; set; }

        [Outlet]
        AppKit.NSTextField LabelStep1 { get; set; }

        [Outlet]
        AppKit.NSTextField LabelStep2 { get; set; }

        [Outlet]
        AppKit.NSTextField LabelStep3 { get; set; }

        [Outlet]
        AppKit.NSTextField LabelStep4 { get; set; }

        [Outlet]
        AppKit.NSTextField LabelSubHeading { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and clears it to null; outlets that are already null
        /// are skipped.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (accessibillityLabel != null)
            {
                accessibillityLabel.Dispose();
                accessibillityLabel = null;
            }

            if (accessibillitySystemSettingsBtn != null)
            {
                accessibillitySystemSettingsBtn.Dispose();
                accessibillitySystemSettingsBtn = null;
            }

            if (accessibillityTerminateCDORDbtn != null)
            {
                accessibillityTerminateCDORDbtn.Dispose();
                accessibillityTerminateCDORDbtn = null;
            }

            if (HelpButtonInfo != null)
            {
                HelpButtonInfo.Dispose();
                HelpButtonInfo = null;
            }

            if (LabelHeading != null)
            {
                LabelHeading.Dispose();
                LabelHeading = null;
            }

            if (LabelStep1 != null)
            {
                LabelStep1.Dispose();
                LabelStep1 = null;
            }

            if (LabelStep2 != null)
            {
                LabelStep2.Dispose();
                LabelStep2 = null;
            }

            if (LabelStep3 != null)
            {
                LabelStep3.Dispose();
                LabelStep3 = null;
            }

            if (LabelStep4 != null)
            {
                LabelStep4.Dispose();
                LabelStep4 = null;
            }

            if (LabelSubHeading != null)
            {
                LabelSubHeading.Dispose();
                LabelSubHeading = null;
            }
        }

    }
}
