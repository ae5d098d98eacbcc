/*
 * Round-trips the program's persisted data. That is a flight session kept as a JSON blob in the
 * settings, teleport locations in the shipped JSON file, profile settings exported to and imported
 * from a named file, and the install type read from the newest launcher folder. Each test saves
 * what it changes and puts it back in finally, because the settings and files are shared with the
 * program and with the other tests.
 */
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
            // "00:00:00" is the flight time of a newly made session.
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
        // The second copy the store reads and writes, a relative path off Windows.
        string fallback = Path.Combine(@"C:\Program Files (x86)\DesktopPilotAssets", "TeleportLocations.json");
        try
        {
            TeleportationCRUD.Reload();
            // A lower-case airport code still finds the single runway in the shipped file, and
            // that runway is then loaded with the ONRUNWAY variant.
            string runway = Assert.Single(TeleportationCRUD.GetRunwayNames("rpll"));
            Assert.NotNull(TeleportationCRUD.LoadTeleport("RPLL", "RUNWAY", runway, "ONRUNWAY"));

            // Airport and type are given in lower case and found below in upper case. Of the
            // numbers, 2.5 comes back as Longitude and 90 as Psi.
            TeleportationCRUD.SaveTeleport("rpxx", "runway", "09", "", 1.5, 2.5, 30, 90, 0, 0);
            TeleportationCRUD.Reload();

            var added = TeleportationCRUD.LoadTeleport("RPXX", "RUNWAY", "09");
            Assert.Equal(2.5, added!.Longitude);
            Assert.Equal(90, added.Psi);
            // Adding a location keeps the existing ones. The same runway under RAMP is not found,
            // so the type is part of the look-up.
            Assert.NotNull(TeleportationCRUD.LoadTeleport("RPLL", "RUNWAY", runway));
            Assert.Null(TeleportationCRUD.LoadTeleport("RPXX", "RAMP", "09"));

            // A location file that no longer parses is kept, not overwritten by the next save.
            File.WriteAllText(file, "{broken");
            // Both copies are broken so that the save cannot fall back to a file that still
            // parses.
            File.WriteAllText(fallback, "{broken");
            TeleportationCRUD.Reload();
            TeleportationCRUD.SaveTeleport("rpyy", "ramp", "A1", "", 1, 2, 3, 0, 0, 0);
            // The broken text is still there after the save, so nothing was written over it.
            Assert.Equal("{broken", File.ReadAllText(file));
        }
        finally
        {
            // Both copies get the shipped text back, and Reload brings the in-memory list into
            // line with it.
            File.WriteAllText(fallback, shipped);
            File.WriteAllText(file, shipped);
            TeleportationCRUD.Reload();
        }
    }

    [Fact]
    public void ProfileSettingsAreExportedAndImported()
    {
        string name = "export-test-" + Guid.NewGuid().ToString("N");
        var saved = (Settings.Default.ClimbValue, Settings.Default.ActiveProfile);
        try
        {
            Settings.Default.ClimbValue = 7;
            Settings.Default.ActiveProfile = "Alpha";
            CRUD_Settings.ExportSettingsToJson(name);

            Settings.Default.ClimbValue = 0;
            // Both values are changed between export and import so the import's effect on each can
            // be seen.
            Settings.Default.ActiveProfile = "Bravo";
            CRUD_Settings.ImportSettingsFromJson(name);

            Assert.Equal(7, Settings.Default.ClimbValue);
            // The active profile is left out of the export, so an import keeps the current one.
            Assert.Equal("Bravo", Settings.Default.ActiveProfile);
        }
        finally
        {
            (Settings.Default.ClimbValue, Settings.Default.ActiveProfile) = saved;
            Settings.Default.Save();
            // The export's folder depends on platform and rights, so a file of this name is
            // deleted from every place it could be.
            foreach (string folder in new[] { Path.Combine(AppContext.BaseDirectory, "Assets"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelveLinAssets"), @"C:\Program Files\MelveLinAssets", @"C:\Program Files (x86)\DesktopPilotAssets" })
                File.Delete(Path.Combine(folder, name + ".json"));
        }
    }

    [Fact]
    public void InstallTypeIsReadFromTheNewestLauncherFolder()
    {
        // On Linux the launcher's Windows root is a folder of that literal name in the working
        // directory, which lets the real search run here.
        string root = @"C:\Program Files\MelveLin Inc";
        string saved = Settings.Default.InstallType;
        try
        {
            // As text "2.10" sorts before "2.9", but as a version it is newer, and "beta" has no
            // version at all. The test expects the 2.10 file to win.
            Directory.CreateDirectory(Path.Combine(root, "DaldaTro Launcher 2.10"));
            Directory.CreateDirectory(Path.Combine(root, "DaldaTro Launcher 2.9"));
            Directory.CreateDirectory(Path.Combine(root, "DaldaTro Launcher beta"));
            File.WriteAllText(Path.Combine(root, "DaldaTro Launcher 2.10", "InstallType.txt"), " AATD \n");
            File.WriteAllText(Path.Combine(root, "DaldaTro Launcher 2.9", "InstallType.txt"), "HOME");

            // The padded " AATD \n" comes back trimmed and is also written to the InstallType
            // setting.
            Assert.Equal("AATD", DaldaTroLauncherLocator.LoadInstallType());
            Assert.Equal("AATD", Settings.Default.InstallType);

            // A newest folder without the file keeps the stored value.
            Directory.CreateDirectory(Path.Combine(root, "DaldaTro Launcher 3.0"));
            // The newest folder, 3.0, has no file, and the search does not fall back to 2.10.
            Assert.Null(DaldaTroLauncherLocator.LoadInstallType());
            Assert.Equal("AATD", Settings.Default.InstallType);
        }
        finally
        {
            Directory.Delete(root, true);
            Settings.Default.InstallType = saved;
            Settings.Default.Save();
        }
    }
}
