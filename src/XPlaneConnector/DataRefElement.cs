using System.Diagnostics;

namespace XPlaneConnector;

public class DataRefElement(string dataref, string units, string description)
{
    public delegate void NotifyChangeHandler(DataRefElement sender, float newValue);

    public DataRefElement() : this("", "", "") { }

    private static int current_id;
    /// <summary>
    /// Taken from a counter shared across instances with an atomic increment, so ids are unique per
    /// process and start at 1.
    /// </summary>
    public int Id { get; set; } = Interlocked.Increment(ref current_id);
    public string DataRef { get; set; } = dataref;
    public int Frequency { get; set; }
    public bool IsInitialized { get; set; } = false;
    public string? Units { get; set; } = units;
    public string? Description { get; set; } = description;
    /// <summary>
    /// Sentinel for "never set". An update carrying exactly float.MinValue raises nothing and
    /// leaves IsInitialized false.
    /// </summary>
    public float Value { get; set; } = float.MinValue;

    public event NotifyChangeHandler? OnValueChange;

    /// <summary>
    /// Returns the time since the last update.
    /// </summary>
    public TimeSpan Age => sw.Elapsed;
    private readonly Stopwatch sw = new();

    /// <summary>
    /// Sets Value with new value, if it has changed and raises OnValueChange.
    /// Does nothing, if the id is different from this elements id.
    /// </summary>
    /// <param name="id">id of data</param>
    /// <param name="value">new values</param>
    /// <returns>if value has been changed</returns>
    public bool Update(int id, float value)
    {
        if (id == Id)
        {
            // Restarted on every matching message, even if the value is unchanged. Age is
            // therefore time since the last message and stays zero before the first.
            sw.Restart();

            // Exact comparison. NaN never equals itself, so a NaN update always raises the event.
            if (value != Value)
            {
                Value = value;
                IsInitialized = true;

                OnValueChange?.Invoke(this, Value);
                return true;
            }
        }

        return false;
    }
}
