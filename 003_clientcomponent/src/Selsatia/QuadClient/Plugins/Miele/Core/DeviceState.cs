namespace Selsatia.QuadClient.Plugins.Miele.Core
{
    /// <summary>
    /// Off to SuperCooling take the implicit values 1 to 14 in order, so reordering them changes
    /// their numbers. Default and Locked are fixed apart from that run.
    /// </summary>
    public enum DeviceState : int
    {
        Unknown = 0,
        Off,
        Ready,
        Programmed,
        WaitingForStart,
        InOperation,
        Pause,
        End,
        Fault,
        ProgramInterrupted,
        Idle, //Standby
        RinseHold,
        Service,
        SuperFrost,
        SuperCooling,
        Default = 144,
        Locked = 145,
    }
}
