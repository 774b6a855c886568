namespace Shared
{
    /// <summary>
    /// State of a button or a component.
    /// </summary>
    public enum BState
    {
        Off,
        On,
        Undefined,
        OFF = Off,
        Inactive = Off,
        BFalse = Off,
        ToggleOff = Off,
        ON = On,
        Active = On,
        BTrue = On,
        Enabled = On,
        ToggleOn = On,
        UnknownState = Undefined,
        BUnknown = Undefined
    }
}
