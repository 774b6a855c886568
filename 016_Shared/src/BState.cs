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
        /// <summary>Added to a state (|=) when a command is sent: it adds no bit, the state stays until the component reports it.</summary>
        Enabled = 0,
        ToggleOn = On,
        UnknownState = Undefined,
        BUnknown = Undefined
    }
}
