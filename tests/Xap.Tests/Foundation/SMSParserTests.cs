/*
 * Tests that check decoding of SMS messages from loggers: fixed 140-byte binary messages and text
 * alarm replies. The first byte of a binary message selects its layout. The generic 10-bit layout
 * carries a channel, a time, an interval, units and a range, followed by packed readings. The
 * combined layout carries flow and pressure readings with bit-packed scales. The tests also check
 * which texts count as alarms and which inputs are rejected.
 */
using System;
using System.Linq;
using Xap.Foundation;
using Xunit;

namespace Xap.Tests.Foundation
{
    public class SMSParserTests
    {
        // Four 10-bit values packed into five bytes, most significant bit first.
        private static void Pack(byte[] data, int index, int a, int b, int c, int d)
        {
            // Value a is stored in bits 30–39 and d in bits 0–9. The loop writes the top byte
            // first.
            long bits = ((long)a << 30) | ((long)b << 20) | ((long)c << 10) | (long)d;
            for (int i = 0; i < 5; i++)
                data[index + i] = (byte)(bits >> (8 * (4 - i)));
        }

        [Fact]
        public void BinaryMessageIsDecodedIntoReadings()
        {
            var sms = new byte[140];
            sms[0] = (byte)SMSParser.MessageCodes.Generic10BitMessage;
            sms[1] = new ChannelIndex(2, ChannelType.Analogue).ToByte();
            // BitConverter writes the bytes in the machine's byte order. 43200 s is 12:00 on the
            // expected date.
            BitConverter.GetBytes((uint)(12 * 3600)).CopyTo(sms, 2);
            sms[6] = (byte)TimeInterval.FIFTEEN_MIN;
            sms[7] = (byte)Valmebex.Data.DataTypeEnum.Pressure;
            sms[8] = (byte)Valmebex.Data.UnitsEnum.Bar;
            // 10 is written at offset 12 and 0 at offset 16. The test expects these as the maximum
            // and the minimum.
            BitConverter.GetBytes(10f).CopyTo(sms, 12);
            BitConverter.GetBytes(0f).CopyTo(sms, 16);
            // Raw 1022 is expected to map to the maximum, so 511 gives 511/1022 × 10 = 5.0. Raw
            // 0x3FF is expected to read as −9999.99.
            Pack(sms, 20, 0, 0x3FE, 511, 0x3FF);
            Assert.True(SMSParser.IsBinaryResponse(sms));

            var message = SMSParser.DecodeSMS(sms).Single();

            Assert.Equal(new ChannelIndex(2, ChannelType.Analogue), message.ChannelNumber);
            // The expected stamp is 12:15, one fifteen-minute interval after the 12:00 that was
            // written.
            Assert.Equal(new DateTime(2000, 1, 1, 12, 15, 0), message.TimeStamp);
            Assert.Equal(TimeInterval.FIFTEEN_MIN, message.Interval);
            Assert.Equal(Valmebex.Data.UnitsEnum.Bar, message.ChannelUnits);
            Assert.Equal(0f, message.MinValue);
            Assert.Equal(10f, message.MaxValue);
            Assert.Equal(0.0, message.DataValues[0], 3);
            Assert.Equal(10.0, message.DataValues[1], 3);
            Assert.Equal(5.0, message.DataValues[2], 1);
            Assert.Equal(-9999.99, message.DataValues[3], 2);
        }

        [Fact]
        public void CombinedMessageScalesFromMinimumToMaximum()
        {
            var sms = new byte[140];
            sms[0] = (byte)SMSParser.MessageCodes.FC;
            sms[1] = (5 << 5) | (3 << 1) | 1;    // day 5, month 3, hour's top bit
            sms[2] = 0x24;                        // hour 18; flow maximum 512/512
            sms[5] = 0x14;                        // flow scale 2^2; pressure maximum 128/128
            sms[7] = 0x01;                        // pressure scale 2^1, minima 0
            sms[8] = 126 << 1;                    // first flow reading at the top of the range
            sms[92] = 0xE0;                       // first pressure reading 14 of 14, second 0

            var messages = SMSParser.DecodeSMS(sms);

            // One combined message decodes into two readings sets, one for flow and one for
            // pressure.
            Assert.Equal(2, messages.Count);
            // The message carries only day, month and hour, so the year is expected to come from
            // the current date.
            Assert.Equal(new DateTime(DateTime.Now.Year, 3, 5, 18, 15, 0), messages[0].TimeStamp);
            // With minima of 0, a reading at the top of its range gives the full scale: 2^2 = 4
            // for flow and 2^1 = 2 for pressure.
            Assert.Equal(4.0, messages[0].DataValues[0], 3);
            Assert.Equal(0.0, messages[0].DataValues[1], 3);
            Assert.Equal(2.0, messages[1].DataValues[0], 3);
            Assert.Equal(0.0, messages[1].DataValues[1], 3);
        }

        [Fact]
        public void AlarmTextIsDecoded()
        {
            string type;
            Assert.True(SMSParser.IsAlarmResponse("dALMCLR=100912,15:07:34,Low A1", out type));
            Assert.Equal("ALMCLR", type);

            // Commas after the date and time fields stay part of the description.
            var alarm = SMSParser.DecodeAlarm("dALARM=100912,15:07:34,High pressure, A1");
            Assert.Equal(new DateTime(2012, 9, 10, 15, 7, 34), alarm.TimeStamp);
            Assert.Equal("High pressure, A1", alarm.Description);
        }

        [Fact]
        public void MalformedMessagesAreRejected()
        {
            // 321312 is not a valid date, so no alarm is returned.
            Assert.Null(SMSParser.DecodeAlarm("dALARM=321312,15:07:34,High"));
            Assert.Null(SMSParser.DecodeAlarm("no alarm here"));
            Assert.False(SMSParser.IsAlarmResponse("dACC1=1"));
            // A binary message must be exactly 140 bytes, so 139 bytes is rejected.
            Assert.False(SMSParser.IsBinaryResponse(new byte[139]));
            var unknown = new byte[140];
            unknown[0] = 0x42;
            Assert.False(SMSParser.IsBinaryResponse(unknown));
            // An unknown message code is rejected and decodes to an empty list, not to an error.
            Assert.Empty(SMSParser.DecodeSMS(unknown));
        }
    }
}
