/*
 * Tests that check decoding of delta data files built byte by byte. The helpers write text lines
 * and packed 7-bit values. A file holds data blocks (a '!' header line, encoded values and a '*'
 * footer) and event blocks (a '"' header line followed by event stamps). The tests also check
 * Float21 conversion in both directions and saturation of values that are too large.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xap.Foundation;
using Xunit;

namespace Xap.Tests.Foundation
{
    public class DeltaFileTests
    {
        // A delta value is written 7 bits a byte, lowest group first: 0-63 as 0x30+, 64-127 as 0xB0+.
        internal static void AddValue(List<byte> bytes, uint value, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // This takes the 7-bit group i. For example, a group of 70 is written as 70 − 0x40
                // + 0xB0 = 0xB6, and a group of 25 as 0x49.
                uint group = (value >> (7 * i)) & 0x7F;
                bytes.Add((byte)(group < 64 ? group + 0x30 : group - 0x40 + 0xB0));
            }
        }

        internal static void AddLine(List<byte> bytes, string text)
        {
            bytes.AddRange(Encoding.ASCII.GetBytes(text + "\r\n"));
        }

        [Fact]
        public void DataBlockFooterAndEventsAreDecoded()
        {
            var bytes = new List<byte>();
            // 100912 is read as 10 Sep 2012.
            AddLine(bytes, "!A1,100912,12:00:00,13,2,5");
            AddValue(bytes, DeltaFile.EncodeToFloat21(1.5f), 3);
            AddValue(bytes, DeltaFile.EncodeToFloat21(-2.25f), 3);
            // A bare CR LF ends the run of values before the footer line.
            bytes.AddRange(new byte[] { 13, 10 });
            AddLine(bytes, "*12:10:00,-2.25,12:20:00,1.5,42,1");
            AddLine(bytes, "\"D1a,100912,1,0.5,1");
            // Four groups hold 28 bits. The test expects the state in bit 27, the whole seconds
            // (3600) from bit 7 up, and the low seven bits (25) read as 0.25 s.
            AddValue(bytes, (1u << 27) | (3600u << 7) | 25u, 4);
            // With bit 27 clear and no low bits, this stamp decodes as state 0 at 90 s.
            AddValue(bytes, (90u << 7), 4);

            var file = new DeltaFile(bytes);

            Assert.True(file.IsValidFile);
            DeltaDataBlock block = Assert.Single(file.DataBlocks);
            Assert.Equal("A1", block.Channel.ToString());
            Assert.Equal(new[] { 1.5f, -2.25f }, block.Values);
            Assert.Equal(TimeInterval.TEN_MIN, block.Header.Interval);
            // Two ten-minute values after 12:00:00 are expected to be stamped 12:10 and 12:20,
            // with the block ending at 12:30.
            Assert.Equal(new DateTime(2012, 9, 10, 12, 10, 0), block.StartTime);
            Assert.Equal(new DateTime(2012, 9, 10, 12, 30, 0), block.EndTime);
            Assert.True(block.HasFooter);
            Assert.Equal(-2.25f, block.Footer.MinValue);
            Assert.Equal(new TimeSpan(12, 20, 0), block.Footer.MaxTime);
            Assert.Equal(42L, block.Footer.Totaliser);
            Assert.Equal(Valmebex.Data.UnitsEnum.Litre, block.Footer.TotalUnits);

            DeltaEventBlock events = Assert.Single(file.EventBlocks);
            Assert.Equal("D1a", events.Channel.ToString());
            Assert.Equal(0.5f, events.Header.EventValue.Value);
            Assert.True(events.Header.ActiveHigh.Value);
            Assert.Equal(2, events.EventStamps.Count);
            Assert.Equal(1, events.EventStamps[0].EventState);
            Assert.Equal(3600.25, events.EventStamps[0].Time.TotalSeconds, 2);
            Assert.Equal(0, events.EventStamps[1].EventState);
            Assert.Equal(TimeSpan.FromSeconds(90), events.EventStamps[1].Time);
        }

        [Fact]
        public void BadHeaderIsDroppedAndBadFooterFailsTheFile()
        {
            var bytes = new List<byte>();
            // 991399 is not a valid date, so the header is dropped and the file has no valid
            // block.
            AddLine(bytes, "!A1,991399,12:00:00,13,2,5");
            AddValue(bytes, DeltaFile.EncodeToFloat21(1f), 3);
            Assert.False(new DeltaFile(bytes).IsValidFile);

            bytes.Clear();
            AddLine(bytes, "!A1,100912,12:00:00,13,2,5");
            AddLine(bytes, "*12:10:00,abc,12:20:00,1.5,42,1");
            // A footer whose minimum cannot be parsed throws a plain Exception, so the whole file
            // fails instead of just that block.
            Assert.Throws<Exception>(() => new DeltaFile(bytes));
        }

        [Fact]
        public void Float21ConvertsBothWays()
        {
            Float21 value = Float21.FromFloat(1.5f);
            Assert.Equal("00E007", value.ToString(Float21DataType.HexCharacters));
            Assert.Equal(1.5f, (float)Float21.FromHex("00E007"));
            Assert.False(value.IsNegative);

            Float21 negative = Float21.FromFloat(-2.25f);
            Assert.True(negative.IsNegative);
            Assert.Equal(-2.25f, (float)Float21.FromASCII(negative.ToString(Float21DataType.ASCIICharacter)));
            Assert.Equal((uint)negative, DeltaFile.EncodeToFloat21(-2.25f));

            Assert.False(Float21.NaN.IsValidValue);
            Assert.True(float.IsNaN(Float21.NaN));
            // A hex string shorter than six characters throws instead of being padded.
            Assert.Throws<IndexOutOfRangeException>(() => Float21.FromHex("00E0"));
        }

        [Fact]
        public void Float21BeyondTheRangeSaturatesToMaximum()
        {
            Float21 saturated = Float21.FromFloat(1e10f);
            Assert.True(saturated.IsValidValue);
            // 1e10 is past the Float21 range. It becomes float.MaxValue and is still marked as a
            // valid value, and the negative side saturates the same way.
            Assert.Equal(float.MaxValue, (float)saturated);
            Assert.Equal(-float.MaxValue, (float)Float21.FromFloat(-1e10f));
            Assert.Equal("00C00F", saturated.ToString(Float21DataType.HexCharacters));
        }
    }
}
