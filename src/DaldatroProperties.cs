/*
 * Holds a single static on/off flag that any code can read or set.
 */
namespace RenneRia
{
    public static class DaldatroProperties
    {
        public static bool PanelSkipEnabled { get; set; }
    }
}
