/*
 * Checks the built converter end to end: each test writes a temporary folder of .rc files, runs
 * the program with command-line switches and reads back what it printed and the JSON it saved. Run
 * starts one process per call and returns its standard output, optionally pointing XDG_CONFIG_HOME
 * at a prepared folder. MakeFolder builds the input tree, including the apps and rules subfolders.
 * The assertions fix how each .rc part maps to its JSON section, which parts are skipped with a
 * printed message, and what the switches change.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Snarl5ConfigConverterCmd.Tests
{
    // Runs the built converter as its user does; Main keeps its settings in statics, so each run
    // is a process of its own.
    public class ConverterTests
    {
        /// <summary>
        /// Returns everything the process wrote to standard output; standard error is not
        /// redirected, so it is not in the result.
        /// </summary>
        private static String Run(String configHome, params String[] args)
        {
            // xunit shadow-copies under Mono, so the .exe is looked up in the test's own folder
            var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Snarl5ConfigConverterCmd.exe"));
            // Each argument is wrapped in double quotes so temporary paths and folder names
            // containing spaces reach the program as one argument.
            info.Arguments = String.Join(" ", args.Select(a => "\"" + a + "\""));
            // Redirecting output and setting EnvironmentVariables both require the process to be
            // started directly rather than through the shell.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // With a null configHome the child inherits this process's environment unchanged.
            if (configHome != null)
            {
                // Only WithoutFoldersTheEtcFolderIsUsed sets this, so the converter finds its
                // default etc folder beneath the given home.
                info.EnvironmentVariables["XDG_CONFIG_HOME"] = configHome;
            }
            using (Process p = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe buffer cannot block the
                // child while this process waits for it to exit.
                String printed = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return printed;
            }
        }

        // a new temporary folder holding the given pairs of file name and text
        private static String MakeFolder(params String[] nameAndText)
        {
            // A new GUID-named folder keeps each test's files apart; nothing here deletes it
            // afterwards.
            String folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // Arguments are consumed in pairs, so an odd count makes nameAndText[n + 1] throw.
            for (int n = 0; n < nameAndText.Length; n += 2)
            {
                String file = Path.Combine(folder, nameAndText[n]);
                // Names such as "apps/one.rc" need their subfolder created before the file is
                // written.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, nameAndText[n + 1]);
            }
            return folder;
        }

        [Fact]
        public void HelpPrintsTheUsageAndStops()
        {
            // The source "/" is given but must be ignored, since help stops the run before any
            // conversion trace is printed.
            String printed = Run(null, "--help", "-i", "/");
            Assert.Contains("Usage: snarl5configconvertercmd", printed);
            Assert.DoesNotContain("Source->", printed);
        }

        [Fact]
        public void InvalidSourceOrDestinationStopsTheRun()
        {
            String folder = MakeFolder();
            String output = Path.Combine(folder, "out.json");
            // The first run names a source that does not exist; the second leaves -o without a
            // value.
            Assert.Contains("Failed: invalid source or destination", Run(null, "-i", Path.Combine(folder, "none"), "-o", output));
            Assert.Contains("Failed: invalid source or destination", Run(null, "-i", folder, "-o"));
            // Neither failed run may create the output file.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void ConvertsEachPartOfTheFolder()
        {
            // The app file includes a comment line, a key and value padded with spaces, and a
            // blank line, which the parser has to tolerate.
            String folder = MakeFolder(
                "registrations.rc", "[apps]\none=1\ntwo=1\n",
                "apps/one.rc", "; app one\n[general]\nauthorised=1\n title = One \nicon=one.png\nregistered=2020-01-02 03:04:05\n\n"
                    + "[ev.alert]\nname=Alert\nenabled=1\ndefault_title=Hi\ndefault_text=There\ndefault_callback=cb\n",
                "apps/two.rc", "[general]\ntitle=Two\n",
                "extensions.rc", "[ext1]\nenabled=1\n[ext2]\nenabled=0\n",
                "subscriptions.rc", "[s1]\nenabled=1\nhostname=h1\nport=9887\n[s2]\nenabled=0\n",
                "forwards.rc", "[f1]\nenabled=1\ndestination_host=fh\ndestination_port=23053\ninclude_authentication=1\n[f2]\n",
                "listeners.rc", "[l1]\nenabled=yes\nallow_forwards=Always\nport=9887\n[l2]\nallow_forwards=never\n",
                "rules.rc", "[r1]\n[r2]\n",
                "rules/r1.rc", "[source]\napp=one\nevent=alert\n[target]\ntype=t\naction=a\nscheme=s\n[general]\nenabled=1\n",
                "rules/r2.rc", "[source]\napp=two\n");
            String output = Path.Combine(folder, "out.json");
            Run(null, "-i", folder, "-o", output);
            JObject json = JObject.Parse(File.ReadAllText(output));

            JToken one = json["Registrations"][0], two = json["Registrations"][1];
            // Registrations follow the order of the [apps] list in registrations.rc.
            Assert.Equal(new[] { "one", "two" }, json["Registrations"].Select(a => (String)a["Guid"]));
            Assert.True((Boolean)one["Authorised"]);
            // The raw line " title = One " must yield the trimmed value "One".
            Assert.Equal("One", (String)one["Title"]);
            Assert.Equal("one.png", (String)one["Icons"]["File"]);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), (DateTime)one["Registered"]);
            // App two has no icon key, so its Icons member is written as JSON null.
            Assert.Equal(JTokenType.Null, two["Icons"].Type);
            JToken e = one["Events"].Single();
            // The section [ev.alert] gives the event id "alert", taken from the part after the
            // dot.
            Assert.Equal("alert", (String)e["Id"]);
            Assert.Equal("Alert", (String)e["Name"]);
            Assert.True((Boolean)e["Enabled"]);
            Assert.Equal("There", (String)e["Defaults"]["Text"]);
            Assert.Equal("cb", (String)e["Defaults"]["Callbacks"]["WhenInvoked"]["Data"]);

            // enabled=1 maps to LoadOnStart and enabled=0 to DontLoadOnStart.
            Assert.Equal(new[] { (int)ExtensionStartMode.LoadOnStart, (int)ExtensionStartMode.DontLoadOnStart }, json["Extensions"].Select(x => (int)x["StartMode"]));

            JToken network = json["Network"];
            Assert.Equal(new[] { true, false }, network["Subscriptions"].Select(s => (Boolean)s["Enabled"]));
            Assert.Equal("h1", (String)network["Subscriptions"][0]["Hostname"]);
            Assert.Equal(9887, (int)network["Subscriptions"][0]["Port"]);
            // f2 is an empty section, so its IncludeAuthentication defaults to false.
            Assert.Equal(new[] { true, false }, network["Forwards"].Select(f => (Boolean)f["IncludeAuthentication"]));
            Assert.Equal(23053, (int)network["Forwards"][0]["Port"]);
            // l1's "yes" counts as true; l2 has no enabled key and comes out false.
            Assert.Equal(new[] { true, false }, network["Listeners"].Select(l => (Boolean)l["Enabled"]));
            // "Always" counts as true and "never" as false.
            Assert.Equal(new[] { true, false }, network["Listeners"].Select(l => (Boolean)l["AllowForwards"]));

            JToken rule = json["Rules"][0];
            Assert.Equal(new[] { "r1", "r2" }, json["Rules"].Select(r => (String)r["Guid"]));
            Assert.Equal("alert", (String)rule["Source"]["EventId"]);
            Assert.Equal("s", (String)rule["Destination"]["Scheme"]);
            // r2's file has no [general] section, so its rule is disabled.
            Assert.Equal(new[] { true, false }, json["Rules"].Select(r => (Boolean)r["Enabled"]));
        }

        [Fact]
        public void MissingPartsAreReportedAndTheRestConverted()
        {
            String folder = MakeFolder(
                "registrations.rc", "[apps]\nmissing=1\none=1\n",
                "apps/one.rc", "[general]\nregistered=not a date\n[a.b.c]\nname=Bad\n",
                "rules.rc", "[r1]\n[r2]\n[r3]\n",
                "rules/r1.rc", "[general]\nenabled=1\n",
                "rules/r3.rc", "[general]\nenabled=1\n");
            String output = Path.Combine(folder, "out.json");
            String printed = Run(null, "-i", folder, "-o", output);
            // An app listed in registrations.rc without its own file is reported and left out
            // instead of stopping the run.
            Assert.Contains("missing.rc not found!", printed);
            // An event section whose name has more than one dot is rejected, which leaves app one
            // with no events.
            Assert.Contains("Invalid event id: a.b.c", printed);
            Assert.Contains("FAILED: rules/r2.rc not found!", printed);
            foreach (String part in new[] { "extensions", "subscriptions", "forwards", "listeners" })
            {
                Assert.Contains("FAILED: " + part + ".rc not found!", printed);
            }

            JObject json = JObject.Parse(File.ReadAllText(output));
            JToken one = json["Registrations"].Single();
            Assert.Equal("one", (String)one["Guid"]);
            Assert.Empty(one["Events"]);
            // An unparseable registered date is stored as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, (DateTime)one["Registered"]);
            // r3 has a valid file yet is expected to be absent, so rule conversion ends at the
            // first missing rule file r2.
            Assert.Equal("r1", (String)json["Rules"].Single()["Guid"]);
        }

        [Fact]
        public void WithoutFoldersTheEtcFolderIsUsed()
        {
            // The nested path is created inside the fake config home that Run passes through
            // XDG_CONFIG_HOME.
            String home = MakeFolder("full phat/snarl 5.0/etc/extensions.rc", "[ext1]\nenabled=1\n");
            // With no switches at all, input is read from the etc folder and settings.json is
            // written into that same folder.
            Run(home);
            String settings = Path.Combine(home, "full phat/snarl 5.0/etc/settings.json");
            Assert.Equal("ext1", (String)JObject.Parse(File.ReadAllText(settings))["Extensions"][0]["Id"]);
        }

        [Fact]
        public void SwitchesControlOutputAndSaving()
        {
            String folder = MakeFolder("extensions.rc", "[ext1]\nenabled=1\n");
            String output = Path.Combine(folder, "out.json");
            // With -t and -v the converted JSON is printed and no file is written.
            Assert.Contains("\"Id\": \"ext1\"", Run(null, "-i", folder, "-o", output, "-t", "-v"));
            Assert.False(File.Exists(output));
            // With -s nothing at all is printed, yet the output file is still saved.
            Assert.Equal("", Run(null, "-s", "-i", folder, "-o", output));
            Assert.True(File.Exists(output));
        }
    }
}
