using System;
using AppKit;
using Foundation;

namespace GuiMac.SettingsDialog
{
	/// <summary>
	/// A row of the alternative rules lists: the arrow that opens a group and the check box that turns the rule on or off.
	/// </summary>
	[Register ("RuleItemController")]
	public class RuleItemController : NSCollectionViewItem
	{
		#region Private Variables
		RuleModel _rule;
		#endregion

		#region Computed Properties
		public NSViewController Parent { get; set; }

		[Export ("Rule")]
		public RuleModel Rule {
			get {
				return _rule;
			}
			set {
				WillChangeValue ("Rule");
				_rule = value;
				DidChangeValue ("Rule");
			}
		}

		[Outlet]
		public NSButton RuleButton { get; set; }

		[Outlet]
		public NSButton RuleCheck { get; set; }
		#endregion

		#region Constructors
		public RuleItemController (IntPtr handle) : base (handle)
		{
		}

		// Called when loading from the XIB
		[Export ("initWithCoder:")]
		public RuleItemController (NSCoder coder) : base (coder)
		{
		}

		// Called to create the view
		public RuleItemController () : base ("RuleItem", NSBundle.MainBundle)
		{
		}
		#endregion

		#region Actions
		[Action ("RuleButtonClicked:")]
		void RuleButtonClicked (NSObject sender)
		{
			// the arrow opens a group, and a second click closes it
			Rule.Open = !Rule.Open;
			(Parent as SettingsSpellingAidViewController)?.RuleClicked (Rule);
		}

		[Action ("RuleCheckClicked:")]
		void RuleCheckClicked (NSObject sender)
		{
			Rule.Enabled = RuleCheck.State == NSCellStateValue.On;
			(Parent as SettingsSpellingAidViewController)?.RuleChecked (Rule);
		}
		#endregion
	}
}
