/*
 * Repair scope codes: 0 means the program only, 1 means everything.
 */
namespace InsMan
{
    public enum RepairMode
    {
        Program = 0, All = 1
    }
}
