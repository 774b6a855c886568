/*
 * Runs the "rename profile" sheet. ViewWillAppear puts the current ProfileName into the text box.
 * Rename then checks the trimmed text against the existing Profiles and against the empty string,
 * and only then calls Parent.TriggerRenameProfile and dismisses. Cancel dismisses without changing
 * anything. Parent, ProfileName and Profiles must all be set before the view is presented.
 */
using System;
using System.Collections.Generic;

using Foundation;
using AppKit;
using ObjCRuntime;

using Shared;

namespace GuiMac.SettingsDialog.NewProfile
{	
	[Register ("RenameProfileViewController")]
	public class RenameProfileViewController : NSViewController
	{
		#region Public variables

		// Parent controller
		public SettingsProfileViewController Parent { get; set; }

		public string ProfileName { get; set; }

		/// <summary>
		/// Existing profiles, used only for the duplicate-name check.
		/// </summary>
		public List<(Guid ID, string ProfileName, string ProfileLocale)> Profiles { get; set; }

		#endregion

		[Outlet]
		private NSButton CancelButton { get; set; }

		[Outlet]
		private NSTextField ProfileNameLabel { get; set; }

		[Outlet]
		private AlphaNumericTextField ProfileNameTextBox { get; set; }

		[Outlet]
		private NSButton RenameButton { get; set; }

		#region Constructors
		// Called when created from unmanaged code
		public RenameProfileViewController (NativeHandle handle) : base (handle)
		{
		}
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// Connect to buttons
			RenameButton.Activated += new EventHandler (RenameButton_Activated);
			CancelButton.Activated += new EventHandler (CancelButton_Activated);
			// The field raises TextAdjusted after it removes illegal characters; the handler tells
			// the user with a sheet.
			ProfileNameTextBox.TextAdjusted += ProfileNameTextBox_TextAdjusted;
		}

		private void ProfileNameTextBox_TextAdjusted(object sender, EventArgs e)
		{
			var alert = new NSAlert()
			{
				MessageText = Resources.IllegalCharacters,
				InformativeText = Resources.IllegalCharactersRemoved
			};
			alert.RunSheetModal(View.Window);
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			RetranslateGui();

			// This runs on every appearance, so the field always starts from ProfileName.
			ProfileNameTextBox.StringValue = ProfileName;
		}

		private void RetranslateGui()
		{
			CancelButton.Title = Resources.CancelButton;
			RenameButton.Title = Resources.Rename;
			ProfileNameLabel.StringValue = Resources.ProfileName;
		}

		#endregion

		#region GUI events Actions


		
		/// <summary>
		/// Rename profile button pressed
		/// </summary>
		private void RenameButton_Activated (object sender, EventArgs e)
		{
			// Update the [Shared] model
			var newProfileName = ProfileNameTextBox.StringValue.Trim();
			// The check is an exact, case-sensitive match on the trimmed name, and it runs before
			// the empty-name check.
			if (ProfileNameExists(newProfileName))
			{
				var alert = new NSAlert()
				{
					MessageText = Resources.ProfileNameAlreadyExists,
					InformativeText = Resources.PleaseChooseAnotherName
				};
				alert.RunSheetModal(View.Window);
				//keep the already entered name
				ProfileNameTextBox.StringValue = newProfileName;
				return;
			}
			if(newProfileName == string.Empty)
			{
				var alert = new NSAlert()
				{
					MessageText = Resources.NoNameGiven,
					InformativeText = Resources.PleaseEnterName
				};
				alert.RunSheetModal(View.Window);
				return;
			}

			// Parent receives the new name first and then closes this controller.
			Parent.TriggerRenameProfile(newProfileName);
			Parent.DismissViewController(this);
			
		}
		
		/// <summary>
		/// Cancel button pressed
		/// </summary>
		private void CancelButton_Activated (object sender, EventArgs e)
		{
			Parent.DismissViewController(this);
		}
		#endregion


		internal void Init(Dictionary<string, ProfileInformation> profiles, string name)
		{
		}

		/// <summary>
		/// Returns true on the first profile whose name matches exactly, and false when the list is
		/// empty.
		/// </summary>
		private bool ProfileNameExists(string profileName)
		{
			foreach (var profile in Profiles)
			{
				if (profile.ProfileName == profileName)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Disposes each outlet that is still connected and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (CancelButton != null)
			{
				CancelButton.Dispose();
				CancelButton = null;
			}

			if (ProfileNameLabel != null)
			{
				ProfileNameLabel.Dispose();
				ProfileNameLabel = null;
			}

			if (ProfileNameTextBox != null)
			{
				ProfileNameTextBox.Dispose();
				ProfileNameTextBox = null;
			}

			if (RenameButton != null)
			{
				RenameButton.Dispose();
				RenameButton = null;
			}
		}
	}
}
