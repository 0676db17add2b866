/*
 * Small static helpers used across the program. They read a version number from assembly file
 * metadata, reach public fields and properties by name through reflection, and convert between
 * strings, booleans, numbers, dates and time spans. None of the methods keep state, so they can be
 * called in any order.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Melon
{
    // handy global functions/methods
    public static class Melon
    {
        public static Version Version
        {
            get
            {
                FileVersionInfo fileVerInfo = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(Melon)).Location);
                return new Version(fileVerInfo.FileMajorPart, fileVerInfo.FileMinorPart);
            }
        }
    }

    // misc goodies
    public static class Goodies
    {
        /// <summary>
        /// Only public instance fields are inspected, not properties. The result is true for null,
        /// for an object with no public string fields, or when every public string field is null or
        /// empty. The first non-empty string stops the scan and returns false.
        /// </summary>
        public static Boolean IsNullOrEmpty(object o)
        {
            if (o == null) return true;

            Boolean isEmpty = true;

            // fields only!
            foreach (var fi in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (fi.FieldType == typeof(String))
                {
                    if (!String.IsNullOrEmpty(fi.GetValue(o) as String))
                    {
                        // a non-empty string was detected
                        isEmpty = false;
                        break;
                    }
                }
            }
            // we made it right through
            return isEmpty;

        }
        public static Boolean CompareStrings(string s1, string s2)
        {
            // Null and "" count as equal. Any other pair uses an ordinal, case-sensitive
            // comparison, so "A" and "a" differ.
            if (String.IsNullOrEmpty(s1) && String.IsNullOrEmpty(s2)) return true;
            return String.Equals(s1, s2);
        }

        public static FileVersionInfo GetThisAppVersionInfo()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return FileVersionInfo.GetVersionInfo(assembly.Location);
        }

        public static int MakeLong(short lowPart, short highPart)
        {
            // The ushort cast stops a negative low part from sign-extending into the high 16 bits.
            // For example, lowPart -1 becomes 0xFFFF, and with highPart 1 the result is 0x1FFFF,
            // which is 131071.
            return (ushort)lowPart | (highPart << 16);
        }

        public static string BoolToString(Boolean b)
        {
            // Produces the "0"/"1" form, which StringToBool reads back correctly.
            if (!b) return "0";
            return "1";
        }

        public static bool StringToBool(string s)
        {
            // The match ignores case. Only yes, true, 1 and -1 count as true, so anything else,
            // including "" and "on", gives false. A null argument throws, because ToLower is
            // called on it.
            switch (s.ToLower())
            {
                case "yes":
                case "true":
                case "1":
                case "-1":
                    return true;
            }
            return false;
        }

        public static void SetStaticProperty<PROPERTY_TYPE>(Type type, String propertyName, PROPERTY_TYPE value)
        {
            // Matches only a public static, non-indexed property whose type is exactly
            // PROPERTY_TYPE. If nothing matches, GetProperty returns null and the SetValue call
            // throws.
            var prop = type.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public, null, typeof(PROPERTY_TYPE), new Type[0], null);
            prop.SetValue(null, value, null);
        }

        public static void SetObjectMember<PROPERTY_TYPE>(object instance, String name, PROPERTY_TYPE value)
        {
            Type xType = instance.GetType();
            MemberInfo[] memberInfos = xType.GetMember(name, BindingFlags.Instance | BindingFlags.Public);
            // An unknown name is ignored silently. Only the kind of the first match decides which
            // path is taken, and members that are neither fields nor properties are left
            // untouched.
            if (memberInfos.Length < 1) return;

            PropertyInfo prop;

            switch (memberInfos[0].MemberType)
            {
                case MemberTypes.Field:
                    {
                        FieldInfo f = xType.GetField(name, BindingFlags.Instance | BindingFlags.Public);
                        f.SetValue(instance, value);
                    }
                    break;

                case MemberTypes.Property:
                        // The property must be non-indexed and declared with exactly
                        // PROPERTY_TYPE, or GetProperty finds nothing.
                        prop = xType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public, null, typeof(PROPERTY_TYPE), new Type[0], null);
                        prop.SetValue(instance, value, null);
                    break;
            }
        }

        public static Boolean GetInstanceField<PROPERTY_TYPE> (object instance, String fieldName, out PROPERTY_TYPE value)
        {
            value = default(PROPERTY_TYPE);
            Boolean success = false;
            // Any failure is caught and reported as false, with value left at its default. This
            // covers a missing field and a value that does not cast to PROPERTY_TYPE.
            try
            {
                Type xType = instance.GetType();
                FieldInfo f = xType.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
                value = (PROPERTY_TYPE) f.GetValue(instance);
                success = true;
            }
            catch (Exception) { }
            return success;
        }

        public static void SetInstanceProperty<PROPERTY_TYPE>(object instance, String propertyName, PROPERTY_TYPE value)
        {
            var prop = instance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public, null, typeof(PROPERTY_TYPE), new Type[0], null);
            prop.SetValue(instance, value, null);
        }

        public static int StringToNumber(string str, int alt)
        {
            int number = 0;
            // Null, empty, non-numeric and out-of-range text all fall back to alt. For example,
            // ("42", 0) gives 42 and ("abc", 0) gives 0.
            if (int.TryParse(str, out number))
            {
                return number;
            }
            return alt;
        }

        public static string SafeDateTimeToRFC(DateTime dt, String alt = "")
        {
            // DateTime.MinValue stands for an unset date and yields alt. Any other value is
            // converted to UTC and formatted with the "r" pattern.
            return (dt != DateTime.MinValue) ? (dt.ToUniversalTime()).ToString("r") : alt;
        }

        public static String SafeDateTime(DateTime dt,String alt = "" )
        {
            return (dt == DateTime.MinValue) ? alt : dt.ToString();
        }

        public static String TimespanToDaysMinutesHoursSeconds(TimeSpan ts)
        {
            // Uses the components, not the totals: 1 day 2 h 3 min 4.9 s gives "1d 2h 3m 4s", and
            // fractions of a second are dropped.
            return string.Format("{0}d {1}h {2}m {3}s", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
        }

        public static String DateTimeToTodayOrYesterday(DateTime dt, Boolean suppressToday = false)
        {
            // is it today
            if (dt.Date == DateTime.Today)
                return (suppressToday == true) ? dt.ToString("HH:mm:ss") : "Today at " + dt.ToString("HH:mm:ss");

            // Dates are compared against the local DateTime.Today, so 23:59:59 on the day before
            // today gives "Yesterday at 23:59:59". Future dates and anything older than yesterday
            // fall through to the default ToString.
            if (dt.Date.AddDays(1) == DateTime.Today)
                return "Yesterday at " + dt.ToString("HH:mm:ss");

            // it isn't today or yesterday, so return the date as a string
            return dt.ToString();
        }

        public static Boolean IsInVisualStudio
        {
            get
            {
                Boolean returnValue = false;

                String[] args = Environment.GetCommandLineArgs();
                if (args != null)
                {
                    if (args.Length > 0)
                    {
                        string s_exe = args[0].ToLower();
                        // True when the first command-line argument, which is the executable path,
                        // ends with vshost.exe once lowercased. An empty argument list gives
                        // false.
                        returnValue = s_exe.EndsWith("vshost.exe");
                    }
                }
                return returnValue;
            }
        }
    }
}
