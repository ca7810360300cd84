/*
 * Exercises the ruleset through its host interface against a settings file written by hand into a
 * fresh temporary folder for each test. Each test writes appSettings with Store, points a new
 * ruleset at that folder with Open, then reads back the Ruleset XML, the map rules of rule 1, or
 * the change-tracking state. Opening a second ruleset on the same folder shows what actually
 * reached the file.
 */
using System;
using System.IO;
using CreateDocuments.Rul;
using iRRX;
using Xunit;

public class RulesetTests
{
    // Each test works in its own folder, given to the ruleset with its trailing separator.
    static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // The trailing separator lets callers append a file name directly, as Store and the
        // dll-path test do.
        return dir + Path.DirectorySeparatorChar;
    }

    // Writes the settings file by hand, as a user would.
    static void Store(string dir, params (string Key, string Value)[] settings)
    {
        string adds = "";
        foreach (var (key, value) in settings)
            adds += $"    <add key=\"{key}\" value=\"{value}\" />\n";
        // Keys and values are interpolated verbatim, so they are not XML-escaped and must not
        // contain quotes or angle brackets.
        File.WriteAllText(dir + "CreateDocuments.Rul.dll.config",
            $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n{adds}  </appSettings>\n</configuration>\n");
    }

    static Ruleset Open(string configBase)
    {
        Ruleset rs = new Ruleset();
        ((iRSnet)rs).Set("ConfigBase", configBase);
        return rs;
    }

    [Fact]
    public void RulesetXmlCarriesStoredOptions()
    {
        string dir = NewFolder();
        // Only the exact spelling True reads as true: TRUE and true come out False, while
        // DocumentCount 7 passes through unchanged.
        Store(dir, ("chkRemoveDoc", "TRUE"), ("chkCreateFieldsOnly", "True"), ("chkCreateBatchFields", "true"), ("DocumentCount", "7"));

        string xml = (string)((iRSnet)Open(dir)).Get("Ruleset");

        Assert.Contains("<Rule ID=\"1\">", xml);
        Assert.Contains("RemoveDocumentStructure=\"False\" DocumentCount=\"7\" CreateFieldsOnly=\"True\" CreateBatchFields=\"False\"", xml);
    }

    [Fact]
    public void RulesetXmlWithNothingStoredHasDefaults()
    {
        string dir = NewFolder();
        // A blank DocumentCount falls back to 1, and the three unstored flags take their defaults
        // of True, False and True.
        Store(dir, ("DocumentCount", "  "));

        string xml = (string)((iRSnet)Open(dir)).Get("Ruleset");

        Assert.StartsWith("<Ruleset Name=\"CreateDocuments\"", xml);
        Assert.Contains("RemoveDocumentStructure=\"True\" DocumentCount=\"1\" CreateFieldsOnly=\"False\" CreateBatchFields=\"True\"", xml);
    }

    [Fact]
    public void MapRulesOfRuleOneAreStoredAndReadBack()
    {
        string dir = NewFolder();
        iRSnet rs = Open(dir);
        rs.Set("DCOMapOpenRule:1", "OpenMap");
        rs.Set("DCOMapCloseRule:1", "CloseMap");

        Assert.Equal("OpenMap", rs.Get("DCOMapOpenRule:1"));
        Assert.Equal("CloseMap", rs.Get("DCOMapCloseRule:1"));
        // A second ruleset on the same folder proves the values were written to the file, not just
        // held in memory.
        iRSnet reopened = Open(dir);
        Assert.Equal("OpenMap", reopened.Get("DCOMapOpenRule:1"));
        Assert.Equal("CloseMap", reopened.Get("DCOMapCloseRule:1"));
    }

    [Fact]
    public void MapRulesOfAnotherRuleAreNotStored()
    {
        string dir = NewFolder();
        iRSnet rs = Open(dir);
        rs.Set("DCOMapOpenRule:1", "OpenMap");
        // Only rule 1 keeps map rules, so both rule-2 Sets are dropped and their Gets return null,
        // while rule 1's unset close rule reads as an empty string.
        rs.Set("DCOMapOpenRule:2", "Other");
        rs.Set("DCOMapCloseRule:2", "Other");

        Assert.Null(rs.Get("DCOMapOpenRule:2"));
        Assert.Null(rs.Get("DCOMapCloseRule:2"));
        Assert.Equal("OpenMap", rs.Get("DCOMapOpenRule:1"));
        Assert.Equal("", rs.Get("DCOMapCloseRule:1"));
    }

    [Fact]
    public void ConfigBaseAcceptsFolderOrDllPathAndIgnoresNonStrings()
    {
        string dir = NewFolder();
        Store(dir, ("RuleOpen", "Stored"));

        // RuleOpen is the stored key behind DCOMapOpenRule:1, and a path ending in the dll name
        // resolves to the same folder.
        iRSnet byDll = Open(dir + "CreateDocuments.Rul.dll");
        Assert.Equal("Stored", byDll.Get("DCOMapOpenRule:1"));

        iRSnet rs = Open(dir);
        // A non-string ConfigBase is ignored, so the earlier folder stays in use.
        rs.Set("ConfigBase", 42);
        Assert.Equal("Stored", rs.Get("DCOMapOpenRule:1"));
    }

    [Fact]
    public void RestorePointTracksAndUndoesChanges()
    {
        string dir = NewFolder();
        Store(dir, ("RuleOpen", "Before"));
        Ruleset rs = Open(dir);
        // A freshly opened ruleset counts as changed until a restore point is taken.
        Assert.True(rs.SettingsHaveChanged());

        rs.CreateRestorePoint();
        Assert.False(rs.SettingsHaveChanged());

        ((iRSnet)rs).Set("DCOMapOpenRule:1", "After");
        Assert.True(rs.SettingsHaveChanged());

        // Restoring reverts both memory and the file, as the reopen below confirms.
        rs.RestorePreviousConfig();
        Assert.False(rs.SettingsHaveChanged());
        Assert.Equal("Before", ((iRSnet)rs).Get("DCOMapOpenRule:1"));
        Assert.Equal("Before", ((iRSnet)Open(dir)).Get("DCOMapOpenRule:1"));
    }
}
