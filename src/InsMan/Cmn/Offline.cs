/*
 * Holds a process-wide offline flag that any code can set or read.
 */
namespace InsMan.Cmn
{
    public static class Offline
    {
        public static bool OfflineMode { get; set; }
    }
}
