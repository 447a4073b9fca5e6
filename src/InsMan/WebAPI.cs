/*
 * Numbers the web service areas, 0 through 7, that a request can target.
 */
namespace InsMan
{
    public enum WebAPI
    {
        App = 0, Installation = 1, Module = 2, TreeInfo = 3, Update = 4, Log = 5, License = 6, Maintenance = 7
    }
}
