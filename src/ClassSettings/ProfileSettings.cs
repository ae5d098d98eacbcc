/*
 * Keeps the list of user profile names as one '|'-joined string in application settings, with the
 * active profile's name stored separately. Each change reads the list, edits it, writes the joined
 * string back and saves at once. Names are matched ignoring case, and renaming or removing the
 * active profile updates the active name too.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenneRia.ClassSettings;

public static class ProfileSettings
{
    private const char Delimiter = '|';

    /// <summary>
    /// Empty and whitespace-only segments are dropped, so "A||B" gives [A, B]; the kept entries are
    /// not trimmed.
    /// </summary>
    public static List<string> GetProfiles()
    {
        var raw = Properties.Settings.Default.UserProfiles;
        if (string.IsNullOrWhiteSpace(raw))
            return new();

        return raw.Split(Delimiter)
                  .Where(p => !string.IsNullOrWhiteSpace(p))
                  .ToList();
    }

    /// <summary>
    /// Returns an empty string instead of null.
    /// </summary>
    public static string GetActiveProfile()
        => Properties.Settings.Default.ActiveProfile ?? string.Empty;

    /// <summary>
    /// The duplicate check ignores case, so adding "work" when "Work" exists does nothing; the name
    /// is trimmed before it is stored.
    /// </summary>
    public static void AddProfile(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return;

        var profiles = GetProfiles();
        if (profiles.Any(p => p.Equals(name, StringComparison.OrdinalIgnoreCase)))
            return;

        profiles.Add(name.Trim());
        SaveProfiles(profiles);
    }

    /// <summary>
    /// Removes every entry matching in any case; if the active profile was removed, the first
    /// remaining profile becomes active, or the empty string when none remain.
    /// </summary>
    public static void RemoveProfile(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return;

        var profiles = GetProfiles();
        profiles.RemoveAll(p => p.Equals(name, StringComparison.OrdinalIgnoreCase));
        SaveProfiles(profiles);

        if (GetActiveProfile().Equals(name, StringComparison.OrdinalIgnoreCase))
        {
            Properties.Settings.Default.ActiveProfile = profiles.FirstOrDefault() ?? string.Empty;
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// Does not check that the name is in the profile list; null is stored as an empty string.
    /// </summary>
    public static void SetActiveProfile(string name)
    {
        Properties.Settings.Default.ActiveProfile = name ?? string.Empty;
        Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Replaces only the first match in place, so the list order is kept, and the active profile
    /// follows the rename.
    /// </summary>
    public static void RenameProfile(string oldName, string newName)
    {
        if (string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName))
            return;

        var profiles = GetProfiles();
        int index = profiles.FindIndex(p => p.Equals(oldName, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
            return;

        profiles[index] = newName.Trim();
        SaveProfiles(profiles);

        if (GetActiveProfile().Equals(oldName, StringComparison.OrdinalIgnoreCase))
            SetActiveProfile(newName.Trim());
    }

    /// <summary>
    /// Each call saves the settings at once.
    /// </summary>
    private static void SaveProfiles(List<string> profiles)
    {
        Properties.Settings.Default.UserProfiles = string.Join(Delimiter.ToString(), profiles);
        Properties.Settings.Default.Save();
    }
}
