namespace Shared
{
    /// <summary>
    /// Type of client, read from the application settings (appconfig.json).
    /// </summary>
    public enum ClientType
    {
        Offline,
        Online,
        CDOrd,
        MacThin,
        Education,
        Dyslexia,
        Renmemex,
        STB0,
        ClientType_IntoWords = Offline
    }
}
