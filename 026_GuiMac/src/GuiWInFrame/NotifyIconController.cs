/*
 * Builds the system-tray icon and its context menu, and routes each item to the App, the
 * ToolbarWindow, the RENMEMEXController or the resource manager. InitStatusBarItem must run before
 * Hide, EnableMenu or any handler, because it creates the NotifyIcon and the menu items those
 * members change. It also subscribes to the toolbar's orientation and docking events. It calls
 * both handlers once so the layout item starts in the right state. Language changes only store the
 * culture and move the check mark, then show a message.
 */
using GuiWInFrame.Properties;
using RENMEMEX;
using Shared;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripItem = System.Windows.Forms.ToolStripItem;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace GuiWInFrame
{
    public class NotifyIconController {
        private readonly RENMEMEXController renmeMexController;
        private readonly ToolbarWindow toolbarWindow;
        private readonly IResourceManager resourceManager;
        private NotifyIcon notifyIcon;
        private ToolStripItem toggleLayoutItem;
        private ToolStripItem toggleAutomaticUpdates;
        private ToolStripMenuItem changeLanguageItem;
        private ToolStripMenuItem adobeInstallerItem;

        public NotifyIconController(RENMEMEXController renmeMexController, ToolbarWindow toolbarWindow, IResourceManager resourceManager)
        {
            this.renmeMexController = renmeMexController;
            this.toolbarWindow = toolbarWindow;
            this.resourceManager = resourceManager;
        }

        public void Hide() {
            notifyIcon.Visible = false;
        }

        public void InitStatusBarItem(string image) {
            // The icon file name is resolved against the folder of the executing assembly.
            var iconLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), image);
            notifyIcon = new NotifyIcon {Icon = new Icon(iconLocation), Visible = true, ContextMenuStrip = new ContextMenuStrip()};
            var resourceManagerMine = new ResourceManager("GuiWInFrame.Properties.Resource", typeof(Resources).Assembly);
            // Supplies the display names shown for each culture code in the language submenu.
            var conv = new LanguageConvert(resourceManager.GetLanguageMap(resourceManagerMine));
            adobeInstallerItem = notifyIcon.ContextMenuStrip.Items.Add(Resource.InstallAdobePlugin, null, InstallAdobe_Click) as ToolStripMenuItem;
            notifyIcon.ContextMenuStrip.Items.Add(Resource.AboutCDORDLabel).Click += ShowAbout;
            // The offline hub client gets no update items, so toggleAutomaticUpdates stays null
            // there.
            if (resourceManager.GetClientType() != ClientType.TALKING_WORD_OFFLINE_HUB) {
                notifyIcon.ContextMenuStrip.Items.Add(Resource.Update).Click += SearchForUpdate;
                toggleAutomaticUpdates = notifyIcon.ContextMenuStrip.Items.Add("Toogle automatic updates on/off");
                toggleAutomaticUpdates.Click += ToggleAutomaticUpdates_Click;
                // The label names the action, i.e. the opposite of the current setting.
                toggleAutomaticUpdates.Text = resourceManager.IsAutoUpdatesEnabled() ? Resource.DisableAutomaticUpdates : Resource.EnableAutomaticUpdates;
            }
            toggleLayoutItem = notifyIcon.ContextMenuStrip.Items.Add("Toggle horizontal/vertical");
            toggleLayoutItem.Click += ToggleToolbarLayout;
            var currentCulture = resourceManager.GetCurrentUiCulture();

            changeLanguageItem = notifyIcon.ContextMenuStrip.Items.Add(Resource.ChangeLanguage) as ToolStripMenuItem;

            // Each item's Tag holds the culture code later passed to SetCurrentUiCulture.
            changeLanguageItem.DropDownItems.Add(conv.toDisplayNameFromISO("da-DK"), null, ChangeLanguage_Click).Tag = "da-DK";
            changeLanguageItem.DropDownItems.Add(conv.toDisplayNameFromISO("en-GB"), null, ChangeLanguage_Click).Tag = "en-GB";
            changeLanguageItem.DropDownItems.Add(conv.toDisplayNameFromISO("nl_NL"), null, ChangeLanguage_Click).Tag = "nl-NL";
            changeLanguageItem.DropDownItems.Add(conv.toDisplayNameFromISO("nb-NO"), null, ChangeLanguage_Click).Tag = "nb-NO";
            changeLanguageItem.DropDownItems.Add(conv.toDisplayNameFromISO("sv-SE"), null, ChangeLanguage_Click).Tag = "sv-SE";
            changeLanguageItem.DropDownItems.Add(conv.toDisplayNameFromISO("fo-FO"), null, ChangeLanguage_Click).Tag = "fo-Fo";

            foreach (ToolStripMenuItem item in changeLanguageItem.DropDownItems)
            {
                // The initial check mark uses a case-insensitive match against the current UI
                // culture.
                if (string.Equals(item.Tag.ToString(), currentCulture, StringComparison.OrdinalIgnoreCase))
                {
                    item.Checked = true;
                }
            }
            
            notifyIcon.ContextMenuStrip.Items.Add(Resource.Signout).Click += Logout_Clicked;
            notifyIcon.ContextMenuStrip.Items.Add(Resource.TerminateCDORDLabel).Click += ShutDown;
            toolbarWindow.ToolbarOrientationChanged += ToolbarLayout_Changed;
            // Called directly once so the label and enabled state match the toolbar before any
            // event arrives.
            ToolbarLayout_Changed(toolbarWindow, toolbarWindow.GetToolbarOrientation());
            toolbarWindow.IsDockedChanged += ToolbarWindow_IsDockedChanged;
            ToolbarWindow_IsDockedChanged(toolbarWindow, toolbarWindow.isDocked);
        }

        private void ToggleAutomaticUpdates_Click(object sender, EventArgs e) {
            // The value is read before flipping, so the new label is computed from !enabled.
            var enabled = resourceManager.IsAutoUpdatesEnabled();
            (Application.Current as App).EnableUpdater(!enabled);
            toggleAutomaticUpdates.Text = !enabled ? Resource.DisableAutomaticUpdates : Resource.EnableAutomaticUpdates;
        }

        private void InstallAdobe_Click(object sender, EventArgs e)
        {
            // Only the first plugin named "Adobe" is installed. The finish handler is attached
            // before Install starts.
            foreach (var plugin in resourceManager.Plugins())
            {
                if (plugin.Name == "Adobe")
                {
                    plugin.InstallationFinished += Plugin_InstallationFinished;
                    plugin.Install(false);
                    break;
                }
            }
        }

        private void Plugin_InstallationFinished(object sender, Shared.InstallationStatus e)
        {
            var plugin = sender as ResourceManagerWin.AdobePluginManagerWin;
            // Detached so repeated menu clicks do not stack handlers on the same plugin.
            plugin.InstallationFinished -= Plugin_InstallationFinished;
            // The menu item is disabled only once the Adobe plugin reports itself installed.
            if (plugin.SourceProgram() == Shared.Programs.Adobe && plugin.IsInstalled)
            {
                MessageBox.Show(Resource.PluginInstalledLabel);
                adobeInstallerItem.Enabled = false;
            }
        }

        private void ChangeLanguage_Click(object sender, EventArgs e) {
            var senderAsItem = sender as ToolStripItem;
            if (senderAsItem != null)
            {
                resourceManager.SetCurrentUiCulture(senderAsItem.Tag.ToString());
                foreach (ToolStripMenuItem item in changeLanguageItem.DropDownItems)
                {
                    // Moves the single check mark to the clicked item using an exact,
                    // case-sensitive tag comparison.
                    if (item.Tag.ToString() == senderAsItem.Tag.ToString())
                    {
                        item.Checked = true;
                    }
                    else
                    {
                        item.Checked = false;
                    }
                }
                AlertWindow.ShowModal(toolbarWindow, Resource.ChangeLanguage, string.Format(Resource.ChangeLanguageMessage, senderAsItem.Text), AlertWindowButton.OK, MessageBoxImage.None);
            }
        }

        private void ToolbarWindow_IsDockedChanged(object sender, bool isDocked) {
            // The orientation toggle is unavailable while the toolbar is docked.
            toggleLayoutItem.Enabled = !isDocked;
        }

        public void ToolbarLayout_Changed(object sender, ToolbarOrientation orientation) {
            // The label names the orientation the toggle will switch to.
            toggleLayoutItem.Text = orientation == ToolbarOrientation.Horizontal ? Resource.SetToolbarVertical : Resource.SetToolbarHorizontal;
        }

        private void ShowAbout(object sender, EventArgs e) {
            (Application.Current as App).ShowAboutInfo(null);
        }

        private void SearchForUpdate(object sender, EventArgs e) {
            (Application.Current as App).Update();
        }

        private void ToggleToolbarLayout(object sender, EventArgs e) {
            toolbarWindow.ToggleToolbarOrientation();
        }

        private async void ShutDown(object sender, EventArgs e) {
            await toolbarWindow.TerminateApplication();
        }

        private async void Logout_Clicked(object sender, EventArgs e) {
            // Signs out before the application is terminated.
            renmeMexController.Logout();
            await toolbarWindow.TerminateApplication();
        }

        public void EnableMenu(bool enable) {
            // Enables or disables the whole context menu at once.
            notifyIcon.ContextMenuStrip.Enabled = enable;
        }
    }
}
