/*
 * Exercises IniFile and its INISection view on a fresh temporary file, writing keys through both
 * and then reading, listing and deleting them.
 */
using Helpers.IO;
using System;
using System.IO;
using Xunit;

namespace Snarl5ConfigConverterCmd.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void ReadsAndChangesAFileOnDisk()
        {
            // A GUID name means the file does not exist when the test starts.
            var ini = new IniFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rc"));
            INISection general = ini.Section("general");
            general.Write("title", "One");
            general.Write("hint", "h");
            ini.Write("name", "Alert", "ev.alert");
            // Writing an existing key replaces its value, so "Alarm" wins.
            ini.Write("name", "Alarm", "ev.alert");
            ini.Write("enabled", "1", "ev.alert");

            // Key and section names are matched without regard to case.
            Assert.Equal("One", ini.Read("TITLE", "General"));
            Assert.Equal("h", general.Read("hint"));
            Assert.True(general.KeyExists("hint"));
            Assert.False(ini.KeyExists("hint", "ev.alert"));
            // Sections are listed in the order they were first written.
            Assert.Equal(new[] { "general", "ev.alert" }, ini.GetSections());
            Assert.Equal("Alarm", ini.Section("ev.alert").Contents()["name"]);

            general.Delete("title");
            ini.DeleteKey("name", "ev.alert");
            Assert.Equal(new[] { "hint" }, general.Contents().Keys);
            Assert.Equal(new[] { "enabled" }, ini.GetSectionContent("ev.alert").Keys);
            ini.DeleteSection("general");
            Assert.Equal(new[] { "ev.alert" }, ini.GetSections());
        }
    }
}
