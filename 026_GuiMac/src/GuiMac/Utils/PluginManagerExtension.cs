/*
 * Extensions that connect a plugin manager to the Mac interface: a label for the install or
 * uninstall action, and a handler that acts on the plugin's current state.
 */
using AppKit;
using Shared;

namespace GuiMac.Utils;

public static class PluginManagerExtension
{
    public static string GetInstallText(this IPluginManager pluginManager)
    {
        // An installed plugin gets the uninstall label and any other gets the install label,
        // followed by the name and the word "plugin".
        return (pluginManager.IsInstalled ? Resources.UninstallLabel + " " : Resources.InstallLabel + " ") +
               pluginManager.Name + " plugin";
    }

    public static void HandleActivation(this IPluginManager pluginManager, string preRequisitesMissingText)
    {
        // The state is read once. Missing prerequisites show a modal alert and change nothing,
        // NotInstalled installs, and every other state uninstalls.
        var state = pluginManager.GetPluginState();
        if (state == PluginState.PreRequisitesMissing)
        {
            var alert = new NSAlert { MessageText = preRequisitesMissingText };
            alert.RunModal();
        }

        else if (state == PluginState.NotInstalled)
        {
            pluginManager?.Install(false);
        }
        else
        {
            pluginManager.Uninstall();
        }
    }
}
