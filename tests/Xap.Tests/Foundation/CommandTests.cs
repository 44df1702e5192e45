/*
 * Tests that check the logger's text command protocol. Commands are built from typed fields and
 * written as text, and replies are parsed back into the same fields. A command starts with '#' and
 * its reply with 'd', so most tests turn one into the other by swapping the first character. The
 * tests also cover error replies, alarm texts, sensor profile checks, escaping, time interval
 * lengths and how repeated replies replace or keep earlier values.
 */
using System;
using System.Linq;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;
using Xunit;

namespace Xap.Tests.Foundation
{
    public class CommandTests
    {
        [Fact]
        public void ChannelConfigurationRoundTripsThroughItsReply()
        {
            var sent = new AnalogueChannelConfiguration(2);
            sent.Enabled.Value = true;
            sent.SampleInterval.Value = TimeInterval.TEN_SEC;
            sent.LogInterval.Value = TimeInterval.FIFTEEN_MIN;
            sent.SMSDataInterval.Value = TimeInterval.SIX_HOUR;
            sent.UserOffset.Value = -1.25f;
            sent.ParameterP1.Value = 10.5f;
            sent.Units.Value = Valmebex.Data.UnitsEnum.Bar;
            // ForceAll writes every field, including fields that have not been edited.
            string command = sent.ToString(CommandFormat.ForceAll);
            Assert.StartsWith("#ACC2=1,", command);
            Assert.Contains(",5,14,0,21,-1.25,", command);

            var received = new AnalogueChannelConfiguration(2);
            // Swapping the '#' for 'd' turns the written command into the reply the logger would
            // send back for it.
            received.Parse("d" + command.Substring(1));

            Assert.True(received.Enabled.Value);
            Assert.Equal(TimeInterval.TEN_SEC, received.SampleInterval.Value);
            Assert.Equal(TimeInterval.FIFTEEN_MIN, received.LogInterval.Value);
            Assert.Equal(TimeInterval.SIX_HOUR, received.SMSDataInterval.Value);
            Assert.Equal(-1.25f, received.UserOffset.Value);
            Assert.Equal(10.5f, received.ParameterP1.Value);
            Assert.Equal(Valmebex.Data.UnitsEnum.Bar, received.Units.Value);
            // Values that come in through Parse count as accepted, so a freshly parsed command has
            // nothing to write under ChangesOnly.
            Assert.False(received.HasChanges);
        }

        [Fact]
        public void ChangesOnlyWritesJustTheEditedFields()
        {
            var cmd = new AnalogueChannelConfiguration(1);
            // Marking the new command as accepted means the log interval set on the next line is
            // its only change.
            cmd.AcceptChanges();
            cmd.LogInterval.Value = TimeInterval.ONE_HOUR;
            // Only the edited field is written, and every other field is left empty. That gives 19
            // comma-separated slots with ONE_HOUR written as 17 in slot 5, counting from 0. The
            // Query format is just the prefix.
            Assert.Equal("#ACC1=,,,,,17" + new string(',', 13), cmd.ToString(CommandFormat.ChangesOnly));
            Assert.Equal("#ACC1", cmd.ToString(CommandFormat.Query));
        }

        [Fact]
        public void ErrorReplyIsParsedIntoAnError()
        {
            Error error;
            // The check skips a leading CR LF. The parsed error holds the code, the prefix of the
            // rejected command and a character position.
            Assert.True(Error.IsError("\r\ndERROR=18,ACC1,6", out error));
            Assert.NotNull(error);
            Assert.Equal(ErrorCode.UNRECOGNISED_COMMAND, error.ErrorType.Value);
            Assert.Equal("ACC1", error.ErrorPrefix.Value);
            Assert.Equal(6, error.CharacterNumber.Value);

            Assert.False(Error.IsError("dACC1=1,0", out error));
            Assert.Null(error);
            // A non-numeric error code means the text is not treated as an error reply.
            Assert.False(Error.IsError("dERROR=xx,ACC1,6", out error));
        }

        [Fact]
        public void ReplyWithWrongPrefixOrBadFieldThrows()
        {
            var cmd = new AnalogueChannelConfiguration(1);
            // Empty fields in a reply are skipped, so only Enabled and the log interval (17,
            // ONE_HOUR) are set here.
            cmd.Parse("dACC1=1,,,,,17");
            Assert.Throws<WrongPrefixException>(() => cmd.Parse("dACC3=0,,,,,9"));
            // The reply with the wrong prefix throws before any field is read, so the values from
            // the first parse are still there.
            Assert.True(cmd.Enabled.Value);
            Assert.Equal(TimeInterval.ONE_HOUR, cmd.LogInterval.Value);

            // 99 is not an accepted interval code. The exception gives the 0-based position of the
            // bad field, which is slot 5.
            var ex = Assert.Throws<InvalidFormatException>(() => cmd.Parse("dACC1=1,,,,,99"));
            Assert.Equal(5, ex.FieldIndex);
            // TryParse reports the bad field in slot 4 by returning false instead of throwing.
            Assert.False(cmd.TryParse("dACC1=1,,,,x"));
        }

        [Fact]
        public void DigitalInputOnSubChannelBGetsOnAndOffAlarmTexts()
        {
            var channel = new DigitalChannel(new ChannelIndex(1, ChannelType.Digital));
            channel.DigitalCommand.SensorType.DigitalEventsB = Valmebex.Data.EventType.RisingEdge;
            // Sub-channel B is set up as a digital input, while sub-channel A keeps its default
            // settings.
            channel.EventConfigSubChannelB.EventType.Value = Valmebex.Data.EventType.DIGITAL_INPUT;

            var descriptions = channel.GetAlarmDescriptionCommands().Cast<AlarmDescriptions>().ToArray();

            // Entry 0 keeps "Low", and entry 1, the digital input, gets "On" as its low-state text
            // and "Off" as its high-state text.
            Assert.Equal("Low", descriptions[0].LowStateDescription.Value);
            Assert.Equal("Off", descriptions[1].HighStateDescription.Value);
            Assert.Equal("On", descriptions[1].LowStateDescription.Value);
        }

        [Fact]
        public void SensorProfileDoesNotMatchAChannelWithOtherEvents()
        {
            var profile = new DigitalSensorProfile("Rainfall", 17) { EventType = Valmebex.Data.EventType.FallingEdge };
            var channel = new DigitalChannelConfiguration(1);
            channel.SensorIndex.Value = 17;
            channel.SensorType.DigitalEventsA = Valmebex.Data.EventType.RisingFalling;
            // The sensor index matches, but the channel's sub-channel A events (RisingFalling)
            // differ from the profile's FallingEdge, so the profile does not match.
            Assert.False(profile.Verify(channel));

            channel.SensorType.DigitalEventsA = Valmebex.Data.EventType.FallingEdge;
            Assert.True(profile.Verify(channel));
        }

        [Fact]
        public void AlarmReReadKeepsTheDeadbandOfTheReply()
        {
            var sent = new AlarmFunction(new ChannelIndex(1, ChannelType.Analogue));
            sent.ProfileAlarmFlag.Value = ProfileFlagType.Profile;
            sent.ProfileAlarmWidth.Value = 3f;
            // This captures the reply for a profile alarm with a width of 3.
            string profileReply = "d" + sent.ToString(CommandFormat.ForceAll).Substring(1);
            sent.ProfileAlarmFlag.Value = ProfileFlagType.FixedWidth;
            sent.Deadband.Value = 2.5f;
            // The second reply is written with the FixedWidth flag and a deadband of 2.5, while
            // the sender still holds a width of 3.
            string fixedReply = "d" + sent.ToString(CommandFormat.ForceAll).Substring(1);

            var received = new AlarmFunction(new ChannelIndex(1, ChannelType.Analogue));
            received.Parse(profileReply);
            received.Parse(fixedReply);

            Assert.Equal(2.5f, received.Deadband.Value);
            // After the fixed-width reply, the received width is 0 and not the 3 from the earlier
            // profile reply, so the second parse does not carry over values from the first.
            Assert.Equal(0f, received.ProfileAlarmWidth.Value);
        }

        [Fact]
        public void DetailsFileGivesEachEntryItsOwnValue()
        {
            var written = new FTPFileDetails();
            written.SiteName.Value = "St John's";
            written.SiteID.Value = "7";
            // The file body is decoded with the same encoding the USB link uses, so the test
            // parses the exact text that would be sent.
            string body = Xap.Foundation.Communications.USBDevice.Encoding.GetString(written.GetFileContents());

            var read = new FTPFileDetails();
            // The FRD reply prefix and file name are added in front of the body to form a full
            // reply. The site ID entry makes sure the site name is not filled from another entry's
            // value.
            read.Parse("dFRD=config\\details.txt," + body);

            Assert.Equal("St John's", read.SiteName.Value);
        }

        [Fact]
        public void GpsIsWrittenWithTheDevicesDecimalPoint()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The de-DE culture uses a comma as its decimal separator, so this shows the output
            // does not depend on the thread's culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var gps = new GPS();
                gps.Latitude.Value = 51.5;
                gps.Longitude.Value = 0.25;
                // The expected text uses '.' as the decimal point and "$>" after each coordinate.
                Assert.Equal("#fws=CONFIG\\GPS.TXT,51.5$>0.25$>", gps.ToString(CommandFormat.Normal));
            }
            finally
            {
                // The thread's culture is restored even if an assertion fails, so tests that run
                // later on this thread are not affected.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FieldsReportOldAndNewValuesAndValidateTheNewOne()
        {
            object validated = null;
            // The validator records the value it was asked about and returns true, which accepts
            // the change.
            var field = new FieldString("old", (s, a) => { validated = a.NewValue; return true; });
            object oldValue = null, newValue = null;
            ((FieldBase)field).ValueChanged += (s, e) => { oldValue = e.OldValue; newValue = e.NewValue; };

            field.Value = "new";

            Assert.Equal("old", oldValue);
            Assert.Equal("new", newValue);
            Assert.Equal("new", validated);
        }

        [Fact]
        public void EscapedTextIsRestoredInOnePass()
        {
            // "$$" becomes a single '$' in one pass, so "$$0" gives "$0" and is not read again as
            // a new escape sequence.
            Assert.Equal("a$,b", EscapeSequence.RemoveEscapedCharacters("a$$,b"));
            Assert.Equal("$0", EscapeSequence.RemoveEscapedCharacters("$$0"));
            string text = "x,$y\r\nz";
            // Commas, '$' and CR LF all survive escaping followed by unescaping.
            Assert.Equal(text, EscapeSequence.RemoveEscapedCharacters(EscapeSequence.AddEscapedCharacters(text)));
        }

        [Fact]
        public void TimeIntervalsGiveTheirDurations()
        {
            Assert.Equal(TimeSpan.FromHours(6), TimeInterval.SIX_HOUR.ToTimeSpan());
            // The millisecond intervals must give exact durations of 10 ms and 500 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(10), TimeInterval.TEN_MS.ToTimeSpan());
            Assert.Equal(TimeSpan.FromMilliseconds(500), TimeInterval.FIVE_HUNDRED_MS.ToTimeSpan());
            Assert.Equal(TimeSpan.FromDays(1), TimeInterval.TWENTYFOUR_HOUR.ToTimeSpan());
        }

        [Fact]
        public void SignalResultsHoldOnlyTheLastReply()
        {
            var results = new SignalStrengthResults("#", "d");
            results.Parse("dSIGRES=100912,15:07:34,20,N,30");
            // The second reply replaces everything from the first, so the results hold 24 and not
            // the first reply's 20 or 30.
            results.Parse("dSIGRES=100912,15:08:34,24,N");

            Assert.Equal(2, results.SignalResults.Count);
            Assert.True(results.SignalResults[0].IsRegistered);
            Assert.Equal(24, results.SignalResults[0].SignalValue);
            Assert.False(results.SignalResults[1].IsRegistered);
            Assert.Equal(12f, results.Percentage);
            // The start time comes from the last reply (15:08:34), not from the first (15:07:34).
            Assert.Equal(new TimeSpan(15, 8, 34), results.StartTime.Value.TimeOfDay);
        }
    }
}
