/*
 * Checks that the calibration marks are kept per profile in the shared settings. The pre-flight
 * mark alone does not unlock the factory step, and adding the in-flight mark to the same profile
 * does.
 */
using RenneRia.ClassSettings;
using RenneRia.Properties;
using Xunit;

// Tests share the settings store (and the simulator port), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenneRia.Tests;

public class CalibrationProfileStateStoreTests
{
    [Fact]
    public void PreFlightMarkIsKeptPerProfile()
    {
        // Both settings are saved and then restored in finally, because the store writes into the
        // same settings the program uses.
        var saved = (Settings.Default.ActiveProfile, Settings.Default.CalibrationProfileStates);
        try
        {
            Settings.Default.CalibrationProfileStates = "";
            ProfileSettings.SetActiveProfile("Alpha");
            CalibrationProfileStateStore.MarkPreFlightDoneForCurrent();

            Assert.True(CalibrationProfileStateStore.IsPreFlightDoneForCurrent());
            Assert.False(CalibrationProfileStateStore.IsFactoryUnlockedForCurrent());

            ProfileSettings.SetActiveProfile("Bravo");
            Assert.False(CalibrationProfileStateStore.IsPreFlightDoneForCurrent());

            // Even with padding and lower case, this name reaches Alpha's record: its earlier
            // pre-flight mark plus this in-flight one unlock the factory step.
            ProfileSettings.SetActiveProfile(" alpha ");
            CalibrationProfileStateStore.MarkInFlightDoneForCurrent();
            Assert.True(CalibrationProfileStateStore.IsFactoryUnlockedForCurrent());
        }
        finally
        {
            (Settings.Default.ActiveProfile, Settings.Default.CalibrationProfileStates) = saved;
            Settings.Default.Save();
        }
    }
}
