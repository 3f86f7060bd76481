/*
 * Service kinds and states as numeric codes; ServiceType skips 5 and jumps to 32, and ServiceState
 * starts at 1.
 */
namespace TrackIt.Core.BLL.Administration
{
    public enum ServiceType
    {
        Application = 0,
        Job = 1,
        Mail = 2,
        Page = 3,
        SSHD = 4,
        ServiceManagement = 6,
        Other = 32
    }

    public enum ServiceState
    {
        Stopped = 1,
        Start_Pending = 2,
        Stop_Pending = 3,
        Running = 4,
        Continue_Pending = 5,
        Pause_Pending = 6,
        Paused = 7,
        UnKnown = 10
    }
}
