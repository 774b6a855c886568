/*
 * Static helpers that show localized NSAlert dialogs: a plain message, a warning attached as a
 * sheet to a given window, and an OK/Cancel confirmation that runs a callback for the chosen
 * button. Each call waits in AppKit's modal loop until the user answers.
 */
using AppKit;
using Foundation;
using GuiMac.VoiceDownload.Model;
using ObjCRuntime;
using Shared;
using System;

namespace GuiMac.Utils;

public static class AlertWindowUtils
{
    public static void ShowModal(string title,string text)
    {
	    var alert = new NSAlert()
	    {
			MessageText = title,
			InformativeText = text,
			AlertStyle = NSAlertStyle.Informational
		};
	    alert.AddButton(Resources.OkButton);
	    alert.RunModal();
    }
    
    public static void ShowWarningDialog(NSWindow window,string text)
	{
        var alert = new NSAlert
        {
            MessageText = Resources.CdOrdLabel,
            InformativeText = text,
            AlertStyle = NSAlertStyle.Warning
        };
		// No button is added, so AppKit supplies its default OK button.
		alert.RunSheetModal(window);
	}
    
    public static void ShowModalConfirmation(string message, Action okAction, Action cancelAction = null)
    {
	    var alert = new NSAlert()
	    {
		    AlertStyle = NSAlertStyle.Informational,
		    MessageText = Resources.CdOrdLabel,
		    InformativeText = message,
	    };
	    alert.AddButton(Resources.OkButton);
	    alert.AddButton(Resources.CancelButton);
	    var result = alert.RunModal();
	    // Buttons map in the order they were added: First is OK and Second is Cancel. A null
	    // cancelAction is skipped.
	    switch (result)
	    {
		    case (int) NSAlertButtonReturn.First:
			    okAction.Invoke();
			    break;
		    case (int) NSAlertButtonReturn.Second:
			    cancelAction?.Invoke();
			    break;
	    }
    }
}
