namespace Shared
{
    /// <summary>
    /// The integration with the desktop of the operating system.
    /// </summary>
    public interface IDesktopIntegration
    {
        IKeyboard GetKeyboard();
        void Close();
    }
}
