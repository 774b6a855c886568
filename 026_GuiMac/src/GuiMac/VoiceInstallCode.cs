namespace GuiMac
{
	/// <summary>
	/// How the modal voice warning ended (its StopModalWithCode codes, read by ViewController.ShowVoiceWarning).
	/// </summary>
	public enum VoiceInstallCode
	{
		VoiceInstalled = 1002,
		VoiceInstallationAborted = 1003
	}
}
