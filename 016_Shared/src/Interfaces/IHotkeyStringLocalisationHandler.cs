/*
 * Contract for turning a key code into display text, with an optional keyboard layout.
 */
namespace Shared.Interfaces
{
	public interface IHotkeyStringLocalisationHandler
	{
		string LocaliseKeyCode(KeyboardLayout? keyboardLayout, KeyCode keyCode);
	}
}
