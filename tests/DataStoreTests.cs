using RenneRia.Properties;
using RenneRia.Utilities;
using Xunit;

namespace RenneRia.Tests;

public class DataStoreTests
{
    [Fact]
    public void FlightSessionIsSavedAndReadBack()
    {
        string saved = Settings.Default.SessionData;
        try
        {
            new SessionData { CenterRoll = 2048, YawMax = 4000, SavedFlightTime = "01:02:03", ActiveProfile = "Alpha" }.Save();

            var read = SessionData.Load();
            Assert.Equal(2048, read.CenterRoll);
            Assert.Equal(4000, read.YawMax);
            Assert.Equal("01:02:03", read.SavedFlightTime);

            // A blob that does not parse gives a fresh session rather than an error.
            Settings.Default.SessionData = "{not json";
            Assert.Equal("00:00:00", SessionData.Load().SavedFlightTime);
        }
        finally
        {
            Settings.Default.SessionData = saved;
            Settings.Default.Save();
        }
    }

    [Fact]
    public void TeleportLocationIsAddedAndReadBackFromTheShippedFile()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Assets", "TeleportLocations.json");
        string shipped = File.ReadAllText(file);
        try
        {
            TeleportationCRUD.Reload();
            string runway = Assert.Single(TeleportationCRUD.GetRunwayNames("rpll"));
            Assert.NotNull(TeleportationCRUD.LoadTeleport("RPLL", "RUNWAY", runway, "ONRUNWAY"));

            TeleportationCRUD.SaveTeleport("rpxx", "runway", "09", "", 1.5, 2.5, 30, 90, 0, 0);
            TeleportationCRUD.Reload();

            var added = TeleportationCRUD.LoadTeleport("RPXX", "RUNWAY", "09");
            Assert.Equal(2.5, added!.Longitude);
            Assert.Equal(90, added.Psi);
            Assert.NotNull(TeleportationCRUD.LoadTeleport("RPLL", "RUNWAY", runway));
            Assert.Null(TeleportationCRUD.LoadTeleport("RPXX", "RAMP", "09"));
        }
        finally
        {
            File.WriteAllText(file, shipped);
            TeleportationCRUD.Reload();
        }
    }
}
