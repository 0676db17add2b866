/*
 * Converts an older set of .rc INI files in a source folder into one indented JSON settings file.
 * Main sets default paths under the roaming application data folder, applies the switches and
 * checks the paths. It then runs six readers, each of which opens one .rc file through IniFile and
 * appends packs to the static MasterSettings tree. Finally the tree is serialised with Json.NET
 * and, unless test mode is on, written over the output file. The switches must be parsed before
 * any reader or print call uses the shared static fields.
 */
using Helpers.IO;
using Melon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Snarl5ConfigConverterCmd
{
    class Program
    {
        /// <summary>
        /// The root that every reader appends to. It starts empty on each run and is serialised
        /// once at the end.
        /// </summary>
        static MasterSettingsPack MasterSettings = new MasterSettingsPack();
        
        static String _sourceFolder = "";
        static String _outputFile = "";

        /// <summary>
        /// Set by -s, -v and -t. print checks _silentMode, and Main checks the other two.
        /// </summary>
        static private Boolean _silentMode = false;
        static private Boolean _verboseMode = false;
        static private Boolean _testMode = false;

        static void Main(string[] args)
        {
            // TrimEnd followed by one added backslash keeps a single separator whether or not the
            // folder path ends with one. The default output file sits inside the default source
            // folder.
            _sourceFolder = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).TrimEnd('\\') + '\\' + "full phat\\snarl 5.0\\etc";
            _outputFile = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).TrimEnd('\\') + '\\' + "full phat\\snarl 5.0\\etc\\settings.json";

            // check for arguments
            if (args.Length>0)
            {
                // --help is recognised only as the first argument. It prints the usage text and
                // returns before any file is touched.
                switch (args[0])
                {
                    case "--help":
                        Console.WriteLine();
                        Console.WriteLine("Usage: snarl5configconvertercmd [-s] [-i source folder] [-o output file]");
                        Console.WriteLine();
                        Console.WriteLine("Converts Snarl 4.0 configuration settings to work with Snarl 5.0");
                        Console.WriteLine("If either source folder or destination file is not provided, %APPDATA% is assumed");
                        return;    
                }

                for (int n = 0; n < args.Length; n++)
                {
                    // Unknown arguments are skipped, and a later switch overrides an earlier one.
                    // -i and -o take the next argument as their value.
                    switch (args[n])
                    {
                        case "-i":
                            // The increment skips past the value so it is not read as a switch. If
                            // -i is the last argument, getArg returns "", Directory.Exists fails,
                            // and the run stops.
                            n++;
                            _sourceFolder = getArg(args, n);
                            break;
                        case "-o":
                            n++;
                            _outputFile = getArg(args, n);
                            break;

                        case "-s":
                            _silentMode = true;
                            break;

                        case "-t":
                            _testMode = true;
                            break;

                        case "-v":
                            _verboseMode = true;
                            break;
                    }
                }
            }

            // Checks only that the source folder exists and that an output path was given; the
            // folder holding the output file is not checked here.
            if (!Directory.Exists(_sourceFolder) || String.IsNullOrEmpty(_outputFile))
            {
                print("Failed: invalid source or destination");
                return;
            }
            
            // start converting
            print("\nSource->" + _sourceFolder);
            print("Dest--->" + _outputFile + "\n");

            // Each reader fills its own list and reports problems through print. A missing .rc
            // file therefore leaves only that list empty while the others still convert, and the
            // order of the calls changes only the console output.
            doRegistrations();
            doExtensions();
            doSubscriptions();
            doForwards();
            doListeners();
            doRules();

            // all done!
            String outText = JsonConvert.SerializeObject(MasterSettings, Newtonsoft.Json.Formatting.Indented);
            if (_verboseMode==true)
            {
                // Verbose mode prints the whole JSON text, unless silent mode hides it.
                print("\n" + outText + "\n");
            }

            // In test mode everything is read and serialised but no file is written. Otherwise
            // WriteAllText replaces any existing output file.
            if (_testMode == false)
            {
                print("Saving...");
                File.WriteAllText(_outputFile, outText);
            }
        }

        private static String getArg(String[] args, int i)
        {
            String retvalue = "";
            // Returns "" when i runs past the end, so a trailing -i or -o yields an empty value
            // instead of throwing.
            if (i< args.Length)
            {
                retvalue = args[i];
            }
            return retvalue;
        }

        private static Boolean doRules()
        {
            print("Processing rules.rc...");
            var ini = new IniFile(_sourceFolder + "\\rules.rc");

            if (ini.FileExists == false)
            {
                print("FAILED: rules.rc not found!");
                return false;
            }

            // Each section name in rules.rc is taken as a rule id naming a file rules\<id>.rc; the
            // contents of those sections are not read.
            var rules = ini.GetSections();

            // now iterate though each rule listed, finding the file for each one and reading it
            foreach (String s_rule in rules)
            {
                var rule = new IniFile(_sourceFolder + String.Format(@"\rules\{0}.rc", s_rule));
                if (rule.FileExists)
                {
                    // Reads app and event from [source], type, action and scheme from [target],
                    // and enabled from [general]. Missing keys become empty strings, and Enabled
                    // is true only for the exact text "1".
                    var r = new RuleSettingsPack();

                    // guid
                    r.Guid = s_rule;

                    // source
                    r.Source = new RuleSourceSettingsPack(rule.Read("app", "source"), rule.Read("event", "source"));
                    
                    // destination
                    r.Destination = new RuleDestinationSettingsPack(rule.Read("type", "target"), rule.Read("action", "target"), rule.Read("scheme", "target"));
                   
                    // settings
                    r.Enabled = (rule.Read("enabled", "general") == "1");

                    // add to pool
                    MasterSettings.Rules.Add(r);
                }
                else 
                {
                    // The first missing rule file ends the whole method with false. Rules already
                    // added stay in the list, and the remaining ones are not read.
                    print(String.Format("FAILED: rules/{0}.rc not found!", s_rule));
                    return false;
                }
            }

            print("done");
            return true;
        }

        private static Boolean doListeners()
        {
            print("Processing listeners.rc...");
            var ini = new IniFile(_sourceFolder + "\\listeners.rc");
            if (ini.FileExists == false)
            {
                print("FAILED: listeners.rc not found!");
                return false;
            }

            // Unlike rules, each listener lives in a section of listeners.rc itself, named by its
            // id.
            var listeners = ini.GetSections();

            foreach (String s_listener in listeners)
            {
                var p = new ListenerSettingsPack();
                
                p.Guid = s_listener;
                // StringToBool accepts yes, true, 1 and -1 in any case, whereas forwards and
                // subscriptions accept only "1".
                p.Enabled = Goodies.StringToBool(ini.Read("enabled", s_listener));
                p.Name = ini.Read("name", s_listener);
                // A missing or non-numeric port becomes 0.
                p.Port = Goodies.StringToNumber(ini.Read("port", s_listener), 0);
                p.Protocol = ini.Read("protocol", s_listener);

                p.Password = ini.Read("password", s_listener);
                p.RequireSecureConnection = Goodies.StringToBool(ini.Read("use_secure_connection", s_listener));

                String af = ini.Read("allow_forwards", s_listener).ToLower();
                // Only the value "always", in any case, turns forwarding on; any other value turns
                // it off.
                p.AllowForwards = (af == "always");

                MasterSettings.Network.Listeners.Add(p);
            }

            print("done");
            return true;
        }

        private static Boolean doForwards()
        {
            print("Processing forwards.rc...");
            var ini = new IniFile(_sourceFolder + "\\forwards.rc");
            if (ini.FileExists == false)
            {
                print("FAILED: forwards.rc not found!");
                return false;
            }

            var forwards = ini.GetSections();

            foreach (String s_forward in forwards)
            {
                var p = new ForwardSettingsPack();

                p.Guid = s_forward;

                p.Enabled = ini.Read("enabled", s_forward) == "1" ? true : false;
                // Forwards use the keys destination_host and destination_port, while subscriptions
                // use hostname and port.
                p.Hostname = ini.Read("destination_host", s_forward);
                p.Name = ini.Read("name", s_forward);
                p.Port = Goodies.StringToNumber(ini.Read("destination_port", s_forward), 0);
                p.Protocol = ini.Read("protocol", s_forward);
                p.IncludeAuthentication = ini.Read("include_authentication", s_forward) == "1" ? true : false;
                p.Password = ini.Read("password", s_forward);

                MasterSettings.Network.Forwards.Add(p);
            }

            print("done");
            return true;
        }

        private static Boolean doSubscriptions()
        {
            print("Processing subscriptions.rc...");
            var ini = new IniFile(_sourceFolder + "\\subscriptions.rc");
            if (ini.FileExists == false)
            {
                print("FAILED: subscriptions.rc not found!");
                return false;
            }

            var subs = ini.GetSections();

            foreach (String s_sub in subs)
            {
                var p = new SubscriptionSettingsPack();
                // Password is not read for subscriptions, so it stays empty in the output.
                p.Guid = s_sub;

                p.Enabled = ini.Read("enabled", s_sub) == "1" ? true : false;
                p.Hostname = ini.Read("hostname", s_sub);
                p.Name = ini.Read("name", s_sub);
                p.Port = Goodies.StringToNumber(ini.Read("port", s_sub), 0);
                p.Protocol = ini.Read("protocol", s_sub);

                MasterSettings.Network.Subscriptions.Add(p);
            }

            print("done");
            return true;
        }

        private static Boolean doExtensions()
        {
            print("Processing extensions.rc...");
            var ini = new IniFile(_sourceFolder + "\\extensions.rc");
            if (ini.FileExists == false)
            {
                print("FAILED: extensions.rc not found!");
                return false;
            }

            var extensions = ini.GetSections();

            foreach (String s_extension in extensions)
            {
                var p = new ExtensionSettingsPack();

                // Only "1" means LoadOnStart. A missing enabled key reads as "" and gives
                // DontLoadOnStart. The section name becomes Id, and Guid stays empty.
                String s = ini.Read("enabled", s_extension);
                p.Id = s_extension;
                p.StartMode = (s == "1" ? ExtensionStartMode.LoadOnStart : ExtensionStartMode.DontLoadOnStart);

                MasterSettings.Extensions.Add(p);
            }

            print("done");
            return true;
        }

        static Boolean doRegistrations()
        {
            print("Processing registrations.rc...");
            var ini = new IniFile(_sourceFolder + "\\registrations.rc");

            if (ini.FileExists == false)
            {
                print("FAILED: registrations.rc not found!");
                return false;
            }

            // Only the key names in [apps] are used, each one an app GUID; the values are ignored.
            // A missing section reads the same as an empty one, and a repeated key name makes
            // GetSectionContent throw.
            var section = ini.GetSectionContent("apps");

            if (section.Count == 0)
            {
                print("FAILED: [apps] section not found!");
                return false;
            }

            foreach (KeyValuePair<String, String> k in section)
            {
                // An app whose own file is missing is reported and skipped, without failing the
                // whole pass.
                parseRegistrationFile(k.Key);
            }

            print("done");
            return true;
        }

        private static void parseRegistrationFile(String guid)
        {
            String f_name = _sourceFolder + String.Format(@"\apps\{0}.rc", guid);
            var app = new IniFile(f_name);
            if (app.FileExists == false)
            {
                print(String.Format("{0}.rc not found!", guid));
                return;
            }
                
            // create the pack
            var p = new AppSettingsPack();

            // general
            p.Authorised = app.Read("authorised", "general") == "1" ? true : false;
            p.Guid = guid;
            p.Hint =  app.Read("hint", "general");

            // Icons stays null, and is written as null, unless the app has a non-empty icon entry.
            String tmp = app.Read("icon", "general");
            if (!String.IsNullOrEmpty(tmp))
            {
                p.Icons = new OxideIconContent();
                p.Icons.File = tmp;
            }
               
            // Empty or unparseable dates come back as DateTime.MinValue.
            p.MostRecentRegistration = safeParseDateTime(app.Read("most_recent_registration", "general"));
            p.MostRecentRegistrationSource = app.Read("most_recent_registration_from", "general");
            p.Password = app.Read("password", "general");
            p.Registered = safeParseDateTime(app.Read("registered", "general"));

            p.Signature =   app.Read("signature", "general");
            p.Title = app.Read("title", "general");
            p.Type = app.Read("type", "general");
            p.Version = app.Read("version", "general");

            var sections = app.GetSections();

            // now deal with the events
            foreach (String s_event in sections)
            {
                // Every section except [general] is treated as an event, and the comparison is
                // case-sensitive. The name must contain exactly one dot, and the part after it
                // becomes the event Id. So "app.done" gives Id "done", while "done" or "a.b.c" is
                // reported and skipped.
                if (s_event != "general")
                {
                    // lose the general section
                    String[] bits = s_event.Split(new char[]{'.'});
                    if (bits.Length == 2)
                    {
                        // make the event pack
                        var e = new EventSettingsPack();
                        e.Action = app.Read("action", s_event);
                        e.Enabled = app.Read("enabled", s_event) == "1" ? true : false;
                        e.Name = app.Read("name", s_event);
                        e.Id = bits[1];

                        // add it to the app
                        p.Events.Add(e);

                        // add the notification
                        e.Defaults = new OxideNotificationContent();

                        e.Defaults.Icon = app.Read("default_icon", s_event);
                        e.Defaults.Sound = app.Read("default_sound", s_event);
                        e.Defaults.Text = app.Read("default_text", s_event);
                        e.Defaults.Title = app.Read("default_title", s_event);

                        // Only the invoked callback is created, and its Data is set even when
                        // default_callback is empty.
                        e.Defaults.Callbacks.WhenInvoked = new OxideCallback();
                        e.Defaults.Callbacks.WhenInvoked.Data = app.Read("default_callback", s_event);
                    }
                    else
                    {
                        print("Invalid event id: " + s_event);
                    }
                }
            }

            // all done
            MasterSettings.Registrations.Add(p);
        }

        private static void print(String text)
        {
            // Silent mode hides every message, failures included, so a silent run gives no console
            // sign of what went wrong.
            if (_silentMode==false)
            {
                Console.WriteLine(text);
            }
        }

        private static DateTime safeParseDateTime(String s)
        {
            DateTime d = DateTime.MinValue;
            // Parsing follows the current culture. An empty or unreadable string throws, the
            // exception is caught, and MinValue is kept, which the callers store as the no-date
            // value.
            try { d = DateTime.Parse(s); } catch
            {
                print("Fixing invalid/missing date...");
            }
            return d;
        }
    }
}
