namespace GuiMac.SettingsDialog.Terms.Model
{
	/// <summary>An entry shown under an expanded subject: a publisher label or a terms list</summary>
	public interface ISubjectContentItem
	{
	}
}
