/*
 * Plain data classes that form the tree Program fills from the old .rc files and serialises to
 * JSON with Json.NET. MasterSettingsPack is the root. Every list and nested object is created by
 * its field initialiser, so the readers can Add to them straight away. All members are public
 * fields, so Json.NET writes each of them, using the initialiser values wherever the converter
 * sets nothing.
 */
using System;
using System.Collections.Generic;

namespace Snarl5ConfigConverterCmd
{
    // this is the master class that holds everything to make the service work
    public class MasterSettingsPack
    {
        /// <summary>
        /// Program never assigns anything under Config, so every value in it reaches the output as
        /// the defaults declared below.
        /// </summary>
        public ConfigPack Config = new ConfigPack();
        public List<AppSettingsPack> Registrations = new List<AppSettingsPack>();
        public List<RuleSettingsPack> Rules = new List<RuleSettingsPack>();
        public List<ExtensionSettingsPack> Extensions = new List<ExtensionSettingsPack>();
        /// <summary>
        /// Not the same type as ConfigPack.Network. This one holds the listener, subscription and
        /// forward lists, while NetworkSettings holds a single flag, so the JSON contains two
        /// Network objects at different depths.
        /// </summary>
        public NetworkSettingsPack Network = new NetworkSettingsPack();
    }

    // general configuration settings
    public class ConfigPack
    {
        public GeneralSettings General = new GeneralSettings();
        public PresenceSettings Presence = new PresenceSettings();
        public DisplaySettings Display = new DisplaySettings();
        public NetworkSettings Network = new NetworkSettings();
        public AdminSettings Admin = new AdminSettings();
        public SecuritySettings Security = new SecuritySettings();
    }

    // Configuration - Security

    public class SecuritySettings
    {
        public Boolean AppsMustRegister = false;
        public Boolean OnlyAllowSecureApps = false;
        public Boolean NoCallbackUrls = false;
        public Boolean IgnoreStyleRequests = false;
        public Boolean IgnoreDoNotLog = false;
    }

    // Configuration - Admin
    public class AdminSettings
    {
        public Boolean UseSslForMgmtServer = false;
        public Boolean UseFancyFont = false;
        public int MgmtServerPort = 9989;
    }

    // Configuration - Network
    public class NetworkSettings
    {
        public Boolean AllowServiceDiscovery = false;
    }
    
    // Configuration - Display
    public class DisplaySettings
    {
        public Boolean PlaySound = false;
        public Boolean StickyNotifications = false;
        /// <summary>
        /// The unit of this number is not set anywhere here.
        /// </summary>
        public int DefaultDuration = 10;
        public String Sound = "Beep";
        public String CustomSound = "";
    }

    // Configuration - Presence
    public class PresenceSettings
    {
        public Boolean AwayWhenComputerLocked = true;
        public Boolean AwayWhenScreensaverRunning = true;
        public Boolean BusyWhenFullScreenAppRunning = true;
        public int IdleMinutes = 30;
        /// <summary>
        /// These modes are plain strings with no enum or validation in this file, so any spelling
        /// is stored exactly as given.
        /// </summary>
        public String AwayMode = "log_missed";
        public String BusyMode = "log_missed";
        public String IfMissedNotifications = "notify";
    }

    // Configuration - General
    public class GeneralSettings
    {
        public Boolean AppsMustRegister = false;
        public Boolean RegularGarbageCollection = false;
        public Boolean LogOnly = false;
        public Boolean AutoUpdate = false;
        public Boolean AllowRightClicks = false;
        public Boolean ShowWelcomeMessageOnStart = true;
    }

    // network settings
    public class NetworkSettingsPack
    {
        /// <summary>
        /// Filled by doListeners, doSubscriptions and doForwards in Program.
        /// </summary>
        public List<ListenerSettingsPack> Listeners = new List<ListenerSettingsPack>();
        public List<SubscriptionSettingsPack> Subscriptions = new List<SubscriptionSettingsPack>();
        public List<ForwardSettingsPack> Forwards = new List<ForwardSettingsPack>();
    }

    /// <summary>
    /// Built by doListeners from one listeners.rc section each. AllowSubscriptions,
    /// ForwardingWhiteList and the two Notify flags are never read from the file, so they keep
    /// these defaults.
    /// </summary>
    public class ListenerSettingsPack
    {
        public String Guid = "";
        public Boolean Enabled = false;
        public String Name = "";
        public String Protocol = "";
        public int Port = 0;
        public String Password = "";
        public Boolean AllowForwards = false;
        public Boolean RequireSecureConnection = false;
        public Boolean AllowSubscriptions = false;
        public String ForwardingWhiteList = "";
        public Boolean NotifyWhenComputersSubscribe = true;
        public Boolean NotifyWhenComputersUnsubscribe = true;
    }

    public class ForwardSettingsPack
    {
        public String Guid = "";
        public Boolean Enabled = false;
        public String Name = "";
        public String Protocol = "";
        public String Hostname = "";
        public int Port = 0;
        public Boolean IncludeAuthentication = false;
        public String Password = "";

        public ForwardSettingsPack() { }
        /// <summary>
        /// The converter uses the parameterless constructor and sets Guid from the section name
        /// afterwards.
        /// </summary>
        public ForwardSettingsPack(String guid) { Guid = guid; }
    }

    /// <summary>
    /// Filled by doSubscriptions, which does not read a password, so Password stays empty in the
    /// output.
    /// </summary>
    public class SubscriptionSettingsPack
    {
        public String Guid = "";
        public Boolean Enabled = false;
        public String Name = "";
        public String Protocol = "";
        public String Hostname = "";
        public int Port = 0;
        public String Password = "";
    }

   

    // extensions
    public class ExtensionSettingsPack
    {
        public String Guid = "";
        public String Id = "";
        /// <summary>
        /// The converter always sets this explicitly.
        /// </summary>
        public ExtensionStartMode StartMode = ExtensionStartMode.LoadOnStart;
        /// <summary>
        /// Never filled by the converter, so it is serialised as an empty JSON object.
        /// </summary>
        public Dictionary<String, String> CustomSettings = new Dictionary<String, String>();
    }

    /// <summary>
    /// With the default serializer settings the value is written as a number: LoadOnStart as 0 and
    /// DontLoadOnStart as 1.
    /// </summary>
    public enum ExtensionStartMode
    {
        LoadOnStart,
        DontLoadOnStart
    }

    

    // rules
    public class RuleSettingsPack
    {
        public String Guid = "";
        /// <summary>
        /// Null after the parameterless constructor. doRules assigns both Source and Destination
        /// right after it creates the pack.
        /// </summary>
        public RuleSourceSettingsPack Source;
        public RuleDestinationSettingsPack Destination;
        public Boolean Enabled = false;
        /// <summary>
        /// SuppressOSD and Apply are not read from the rule files, so they keep these defaults.
        /// </summary>
        public Boolean SuppressOSD = false;
        public String Apply = "always";

        public RuleSettingsPack() {}
        /// <summary>
        /// Gives empty Source and Destination objects instead of nulls.
        /// </summary>
        public RuleSettingsPack(String guid) 
        { 
            Guid = guid;
            Source = new RuleSourceSettingsPack("", "");
            Destination = new RuleDestinationSettingsPack("", "", "");
        }
    }

    public class RuleSourceSettingsPack
    {
        public String AppId = "";
        public String EventId = "";

        public RuleSourceSettingsPack(String appId, String eventId)
        {
            AppId = appId;
            EventId = eventId;
        }
    }

    public class RuleDestinationSettingsPack
    {
        public String Type = "";
        public String Action = "";
        public String Scheme = "";

        public RuleDestinationSettingsPack(String type, String action, String scheme)
        {
            Type = type;
            Action = action;
            Scheme = scheme;
        }
    }

    // registrations 

    // per-app settings bundle
    public class AppSettingsPack
    {
        public String Guid = "";
        public Boolean Authorised = false;
        public String Signature = "";
        public String Type = "";
        public String Title = "";
        public String Password = "";
        /// <summary>
        /// DateTime.MinValue marks a date that was missing or could not be parsed. Json.NET writes
        /// it as 0001-01-01T00:00:00.
        /// </summary>
        public DateTime Registered = DateTime.MinValue;
        public String Hint = "";

        public String Version = "";

        public DateTime MostRecentRegistration = DateTime.MinValue;
        public String MostRecentRegistrationSource = "";

        /// <summary>
        /// Defaults is never set by the converter, so it is written as null. Icons is created only
        /// when the app file has a non-empty icon entry.
        /// </summary>
        public OxideNotificationContent Defaults;
        public OxideIconContent Icons;

        public List<EventSettingsPack> Events = new List<EventSettingsPack>();

        public AppSettingsPack() {}
        public AppSettingsPack(String guid) { Guid = guid; }
    }

    public class OxideCallback
    {
        /// <summary>
        /// The converter creates only WhenInvoked and sets its Data from default_callback; Type and
        /// Args stay null.
        /// </summary>
        public String Type;
        public String Data;
        public String Args;
    }

    public class OxideCallbacks
    {
        public OxideCallback WhenInvoked;
        public OxideCallback WhenDismissed;
        public OxideCallback WhenExpires;
        public OxideCallback WhenSnoozed;
    }

    public class OxideIconContent
    {
        /// <summary>
        /// These are alternative ways to name an icon; the converter fills only File.
        /// </summary>
        public String Stock;
        public String File;
        public String Encoded;
        public String App;
        public String Resource;
        public String Url;
        public String Base64;
    }

    public class OxideNotificationContent
    {
        // main content
        public String Title;
        public String Text;
        public String Icon;
        public String Sound;

        // misc
        public bool? Sticky = null;
        public Dictionary<String, String> Data = new Dictionary<string, String>();
        public Dictionary<String, String> Headers = new Dictionary<string, string>();

        /// <summary>
        /// These are nullable so an unset value can be told apart from 0. With the default settings
        /// Json.NET writes unset values as null.
        /// </summary>
        public int? Priority = null;
        public int? ReplyPort = null;
        public DateTime? ScheduledFor = null;

        // callbacks / labels
        public OxideIconContent Icons = new OxideIconContent();
        /// <summary>
        /// Created eagerly, so Callbacks.WhenInvoked can be assigned without a null check, although
        /// all four of its members start null.
        /// </summary>
        public OxideCallbacks Callbacks = new OxideCallbacks();
        public String CallbackButtonLabel;
        public String UidToReplace;
    }

    // an individual event within an app
    public class EventSettingsPack
    {
        public String Guid = "";
        public String Id = "";
        public String Name = "";
        public String Action = "";
        public Boolean Enabled = true;
        /// <summary>
        /// parseRegistrationFile replaces this instance with a fresh one after adding the event,
        /// which ends up the same.
        /// </summary>
        public OxideNotificationContent Defaults = new OxideNotificationContent();

        public EventSettingsPack() { }
        /// <summary>
        /// Gives the event a fresh random GUID. The parameterless constructor, which the converter
        /// uses, leaves Guid empty.
        /// </summary>
        public EventSettingsPack(String id) { Guid = System.Guid.NewGuid().ToString(); Id = id; }
    }

}
