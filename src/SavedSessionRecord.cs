using System.Text.Json;
using RenneRia.Properties;

namespace RenneRia
{
    /// <summary>
    /// A saved configuration record that includes the sensor values plus a user-supplied name.
    /// </summary>
    public class SavedSessionRecord
    {
        /// <summary>
        /// Pairs a name and save time with a full SessionData copy. Both strings default to empty.
        /// </summary>
        public string SaveName { get; set; } = "";
        public string SavedAt { get; set; } = "";
        public SessionData Data { get; set; } = new();
    }
}
