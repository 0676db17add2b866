/*
 * Pins down the behaviour of the Goodies helpers: string, number and date conversions with their
 * edge cases, members set and read by name through reflection, and the version reported for the
 * assembly. Each assertion carries an input chosen to show one rule, such as a fallback value or
 * case handling.
 */
using Melon;
using System;
using Xunit;

namespace Snarl5ConfigConverterCmd.Tests
{
    public class GoodiesTests
    {
        /// <summary>
        /// The nested type gives the reflection helpers an instance property and a static property;
        /// Count is static, so any test that sets it changes it for all tests.
        /// </summary>
        class Holder
        {
            public String Name { get; set; }
            public static int Count { get; set; }
        }

        [Fact]
        public void ConversionsFollowTheirRules()
        {
            // Matching ignores case, and "-1" also counts as true.
            Assert.True(Goodies.StringToBool("YES"));
            Assert.True(Goodies.StringToBool("-1"));
            Assert.False(Goodies.StringToBool(""));
            // Text that is not a number returns the supplied default instead of throwing.
            Assert.Equal(7, Goodies.StringToNumber("abc", 7));
            // The low word -1 is masked to 0xFFFF and the high word 1 is shifted left by 16, which
            // gives 0x0001FFFF.
            Assert.Equal(0x0001FFFF, Goodies.MakeLong(-1, 1));
            Assert.Equal("0", Goodies.BoolToString(false));
            // Null and the empty string compare as equal, but the comparison is case-sensitive.
            Assert.True(Goodies.CompareStrings(null, ""));
            Assert.False(Goodies.CompareStrings("a", "A"));
            // DateTime.MinValue stands for "no date" and returns the fallback text.
            Assert.Equal("none", Goodies.SafeDateTimeToRFC(DateTime.MinValue, "none"));
            Assert.Equal("Thu, 02 Jan 2020 03:04:05 GMT", Goodies.SafeDateTimeToRFC(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc)));
            Assert.Equal("", Goodies.SafeDateTime(DateTime.MinValue));
            // 90061 seconds is 86400 + 3600 + 60 + 1, so it reads as one of each unit.
            Assert.Equal("1d 1h 1m 1s", Goodies.TimespanToDaysMinutesHoursSeconds(TimeSpan.FromSeconds(90061)));
            // One hour before midnight today always falls on the previous day.
            Assert.StartsWith("Yesterday at ", Goodies.DateTimeToTodayOrYesterday(DateTime.Today.AddHours(-1)));
        }

        [Fact]
        public void ReflectionHelpersSetAndGetMembers()
        {
            var icon = new OxideIconContent();
            // A new icon with no file set counts as empty.
            Assert.True(Goodies.IsNullOrEmpty(icon));
            Goodies.SetObjectMember(icon, "File", "one.png");
            Assert.False(Goodies.IsNullOrEmpty(icon));
            String file;
            Assert.True(Goodies.GetInstanceField(icon, "File", out file));
            Assert.Equal("one.png", file);
            // An unknown member name returns false instead of throwing.
            Assert.False(Goodies.GetInstanceField(icon, "Missing", out file));

            var holder = new Holder();
            Goodies.SetObjectMember(holder, "Name", "a");
            Assert.Equal("a", holder.Name);
            Goodies.SetInstanceProperty(holder, "Name", "b");
            Assert.Equal("b", holder.Name);
            Goodies.SetStaticProperty(typeof(Holder), "Count", 3);
            Assert.Equal(3, Holder.Count);
        }

        [Fact]
        public void VersionComesFromTheFile()
        {
            Assert.Equal(new Version(1, 0), global::Melon.Melon.Version);
            // FileVersion is read from the assembly's file version, which is fixed at 1.0.0.0.
            Assert.Equal("1.0.0.0", Goodies.GetThisAppVersionInfo().FileVersion);
        }
    }
}
