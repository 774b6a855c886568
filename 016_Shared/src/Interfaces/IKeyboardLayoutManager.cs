namespace Shared.Interfaces
{
	public interface IKeyboardLayoutManager
	{
		/// <summary>
		/// Gets the installed keyboard layout on device
		/// </summary>
		KeyboardLayout GetKeyboardLayout();

		/// <summary>
		/// Localises the given keycode into a string with logic based on the keyboard layout used
		/// </summary>
		/// <param name="keyCode">KeyCode in scan code format</param>
		string LocaliseKeyCode(KeyCode keyCode);
	}
}
