/*
 * Classifies incoming SMS text as alarm or binary and decodes 140-byte binary messages into
 * per-channel _10BitMessage records, and parses alarm text into Alarm objects. DecodeSMS reads the
 * first byte to choose the header size and the number of records: one for the 10-bit
 * single-channel codes, or two (flow, then pressure) for the combined codes. It then splits the
 * bytes into header and data, fills each record's metadata with DecodeBinaryMessageHeader, and
 * passes the data bytes through DecodeBinaryData to the matching value decoder. Readings marked by
 * the all-ones raw code become -9999.99. Decoders catch their own exceptions and report failure as
 * false instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xap;
using System.Collections.Generic;
using Valmebex.Data;
using Valmebex.Utilities;
using System.Globalization;

namespace Xap.Foundation
{
    public class SMSParser
    {
        #region MessageCodes
        public enum MessageCodes : byte
        {
            Generic10BitMessage = 0xf2, //generic encoded data message
            Flow10BitMessage = 0xf3, //flow Encoded data message
            FC = 0xfc, //combined flow+pressure message @ 15 min interval
            FD = 0xfD, //Combined flow+pressure message @ 30 min interval
            FE = 0xfE,//Combined flow+pressure message @ 1 Hour interval
            FF = 0xfF,//Combined flow+pressure message @ 2 Hour interval
            UnDefined = 0x00
        }
        #endregion
        #region PrivateData

        /// <summary>
        /// The size arithmetic in DecodeSMS and the decoders relies on this length: 140 - 12 = 128
        /// data bytes for single-channel codes and 140 - 2 = 138 for combined codes. Only the
        /// byte-array IsBinaryResponse checks it; DecodeSMS does not.
        /// </summary>
        private const int BINARYMESSAGELENGTH = 140; //Binary message lenghts are always 140
        #endregion
        private const string TAG = "SMS Parser";

        #region 10BitMessage class

        /// <summary>
        /// One decoded channel: timing, units and range from the header, plus up to 96 readings
        /// that the decoders write by index into DataValues.
        /// </summary>
        public class _10BitMessage
        {
            private double[] m_DataValues = new double[96]; //Contains a days worth of data ( @ 15 min averages )

            private DateTime m_dtTimeStamp = DateTime.MinValue; //Date/Time of last data point 

            private MessageCodes m_MessageCode;
            private ChannelIndex m_bChannelNumber;

            private TimeInterval m_interval;

            private DataTypeEnum m_ChannelType;
            private UnitsEnum m_ChannelUnits;
            private UnitsEnum m_TotaliserUnits;
            private long m_longTotaliserValue;

            /// <summary>
            /// Set only by the single-channel decode path; combined messages leave MinValue and
            /// MaxValue at zero.
            /// </summary>
            private float m_dblMinValue;
            private float m_dblMaxValue;

            public float MinValue
            {
                get
                {
                    return m_dblMinValue;
                }

                set
                {
                    m_dblMinValue = value;
                }
            }


            public float MaxValue
            {
                get
                {
                    return m_dblMaxValue;
                }

                set
                {
                    m_dblMaxValue = value;
                }
            }

            public double[] DataValues
            {
                get
                {
                    return m_DataValues;
                }

                // The decoders write into the existing array by index and copy up to 96 values
                // into it, so a replacement array needs at least 96 slots or decoding fails.
                set
                {
                    m_DataValues = value;
                }
            }

            /// <summary>
            /// True only for a strictly positive totaliser, so a decoded value of zero counts as no
            /// totaliser.
            /// </summary>
            public Boolean HasTotaliser
            { get { return m_longTotaliserValue > 0; } }

            public long TotaliserValue
            {
                get
                {
                    return m_longTotaliserValue;
                }

                set
                {
                    m_longTotaliserValue = value;
                }
            }


            public UnitsEnum ChannelUnits
            {
                get
                {
                    return m_ChannelUnits;
                }

                set
                {
                    m_ChannelUnits = value;
                }
            }
            public UnitsEnum TotaliserUnits
            {
                get
                {
                    return m_TotaliserUnits;
                }

                set
                {
                    m_TotaliserUnits = value;
                }
            }
            public MessageCodes MessageCode
            {
                get
                {
                    return m_MessageCode;
                }

                set
                {
                    m_MessageCode = value;
                }
            }

            public ChannelIndex ChannelNumber
            {
                get
                {
                    return m_bChannelNumber;
                }

                set
                {
                    m_bChannelNumber = value;
                }
            }

            public DateTime TimeStamp
            {
                get
                {
                    return m_dtTimeStamp;
                }

                set
                {
                    m_dtTimeStamp = value;
                }
            }

            public TimeInterval Interval
            {
                get
                {
                    return m_interval;
                }

                set
                {
                    m_interval = value;
                }
            }

            public DataTypeEnum ChannelType
            {
                get
                {
                    return m_ChannelType;
                }

                set
                {
                    m_ChannelType = value;
                }
            }
        }

        #endregion


        #region StaticMethods

        //creates a string from bytearray
        public static string ConvertBytesToHexString(byte[] bytes)
        {
            // Decodes the bytes as UTF-7 text and returns those characters; no hexadecimal
            // formatting takes place.
            System.Text.UTF7Encoding encoding = new UTF7Encoding();

            return encoding.GetString(bytes);
        }

        //Determines if a specifed message is an "Alarm Response" type
        public static bool IsAlarmResponse(string a_strMessage)
        {
            string strAlarmType = "";
            return IsAlarmResponse(a_strMessage, out strAlarmType);
        }

        public static bool IsAlarmResponse(string a_strMessage, out string alarmType)
        {
            // The prefixes are matched case-insensitively and do not overlap, so the order of the
            // three checks does not change the result.
            if (a_strMessage.StartsWith("dALARM", StringComparison.InvariantCultureIgnoreCase))
            {
                alarmType = "ALARM";
                return true;
            }
            else if (a_strMessage.StartsWith("dALMCLR", StringComparison.InvariantCultureIgnoreCase))
            {
                alarmType = "ALMCLR";
                return true;
            }
            else if (a_strMessage.StartsWith("dCONTROL", StringComparison.InvariantCultureIgnoreCase))
            {
                alarmType = "CONTROL";
                return true;
            }

            alarmType = string.Empty;
            return false;

        }

        //Determine if a specified message is a "Binary" type
        public static bool IsBinaryResponse(string a_strMessage)
        {
            // Requires an uppercase F2, F3 or FC to FF at the start, followed by at least 278 more
            // characters, which is 140 bytes written as hex pairs. With no end anchor, longer
            // strings also match.
            Regex reqularexpression = new Regex("(^F[2-3])(.{278})|(^F[C-F])(.{278})");

            return reqularexpression.IsMatch(a_strMessage);
        }

        public static bool IsBinaryResponse(byte[] a_arbyteMessage)
        {
            MessageCodes MessageCode = MessageCodes.UnDefined;

            try
            {
                // IsDefined accepts the raw byte because the enum's underlying type is byte. A
                // first byte of 0x00 maps to UnDefined and is rejected. A null or empty array
                // throws inside the try and returns false.
                if (Enum.IsDefined(typeof(MessageCodes), a_arbyteMessage[0]))
                {
                    MessageCode = (MessageCodes)a_arbyteMessage[0];
                }

                return (MessageCode != MessageCodes.UnDefined) & (a_arbyteMessage.Length == BINARYMESSAGELENGTH);
            }
            catch
            {
                return false;
            }
        }
        //Decodes a specified SMS string response
        //
        //Takes the ascii encoded binary string then decodes the 10 bit values as specified in the binary message description
        //
        //The bytes are arranged as follows
        //
        //Bit	159	151 143 ....31  23  15   7           
        //byte  0	1   2   3  ..20  21  22  23
        //      |---|---|---|--|10-bit values---|  
        //
        //The format for this is
        //
        //|1100000000|1034433323|2233222112|1111110000|
        //| value  0      value  1     value  2     value  3 | Etc 
        public static List<_10BitMessage> DecodeSMS(byte[] a_arbyteMessage)
        {
            var messages = new List<_10BitMessage>();

            // Unknown first bytes keep the 12-byte default and an empty list, and the Count check
            // below then skips decoding, so the result is an empty list.
            int iHeadersize = 12;
            switch ((MessageCodes)a_arbyteMessage[0])
            {
                case MessageCodes.Generic10BitMessage:
                case MessageCodes.Flow10BitMessage:
                    iHeadersize = 12;
                    messages = new List<_10BitMessage> { new _10BitMessage() };
                    break;
                case MessageCodes.FC:
                case MessageCodes.FD:
                case MessageCodes.FE:
                case MessageCodes.FF:
                    iHeadersize = 3;
                    messages = new List<_10BitMessage> { new _10BitMessage(), new _10BitMessage() };
                    break;
            }


            byte[] arbyteHeader = new byte[iHeadersize];
            int datastartindex = iHeadersize;

            // In combined messages the third header byte is shared: its high nibble is the hour
            // and its low nibble starts the flow range. Data therefore begins one byte early, at
            // index 2.
            if (iHeadersize == 3)
            {
                datastartindex -= 1;
            }

            byte[] arbyteData = new byte[a_arbyteMessage.Length - datastartindex];


            Array.Copy(a_arbyteMessage, 0, arbyteHeader, 0, iHeadersize);
            Array.Copy(a_arbyteMessage, datastartindex, arbyteData, 0, arbyteData.Length);

            // If the header fails to decode, the records are still returned, but without readings.
            if (messages.Count > 0 && DecodeBinaryMessageHeader(ref messages, arbyteHeader))
            {
                DecodeBinaryData(messages, arbyteData);
            }
            return messages;
        }
        //Decodes the header parts of the provided binary mesage
        private static bool DecodeBinaryMessageHeader(ref List<_10BitMessage> messages, byte[] arbHeader)
        {
            try
            {
                foreach (var message in messages)
                {
                    // Every record in a combined message gets the same code and timestamp; only
                    // channel type, units and channel number differ between them.
                    message.MessageCode = (MessageCodes)arbHeader[0];

                    if (arbHeader.Length == 3)
                    {
                        message.Interval = TimeInterval.FIFTEEN_MIN;

                        // Day takes 5 bits from the low 2 bits of byte 0 and the top 3 of byte 1,
                        // month takes bits 1 to 4 of byte 1, and hour takes bit 0 of byte 1 plus
                        // the top nibble of byte 2. For example, byte 1 = 0x2A gives day bits 001
                        // and month 5.
                        int day = ((arbHeader[0] & 0x03) << 3) + ((arbHeader[1] & 0xe0) >> 5);
                        int month = (arbHeader[1] & 0x1E) >> 1;
                        int hour = ((arbHeader[1] & 0x01) << 4) + ((arbHeader[2] & 0xF0) >> 4);

                        // The year comes from the local clock and the minute is fixed at 15. A
                        // zero or out-of-range month, day or hour makes the DateTime constructor
                        // throw, so the method returns false.
                        message.TimeStamp = new DateTime(DateTime.Now.Year, month, day, hour, 15, 0);

                        // Index 0 is the flow record and index 1 the pressure record, matching the
                        // order in which DecodeCombinedBinaryMessageData copies values into
                        // messages[0] and messages[1].
                        if (messages.IndexOf(message) == 0)
                        {
                            message.ChannelType = DataTypeEnum.FlowMeter;
                            message.ChannelUnits = UnitsEnum.Millimetre;
                            message.ChannelNumber = new ChannelIndex(1, ChannelType.Digital, SubChannel.A, false);
                        }
                        else
                        {
                            message.ChannelType = DataTypeEnum.Pressure;
                            message.ChannelUnits = UnitsEnum.KilopascalGauge;
                            message.ChannelNumber = new ChannelIndex(1, ChannelType.Analogue, SubChannel.None, false);
                        }
                    }
                    else
                    {
                        // The 12-byte header holds the channel in byte 1 and a seconds offset from
                        // the start of 2000 in bytes 2 to 5.
                        message.ChannelNumber = ChannelIndex.FromByte(arbHeader[1]);

                        message.TimeStamp = new DateTime(2000, 1, 1);

                        // BitConverter reads the four bytes in the machine's byte order, which is
                        // little-endian on common platforms.
                        uint Offset = BitConverter.ToUInt32(arbHeader, 2);

                        message.TimeStamp = message.TimeStamp.AddSeconds(Offset);

                        if (message.MessageCode == MessageCodes.Generic10BitMessage)
                        {
                            // Raw header bytes are cast straight into the enums without a range
                            // check.
                            message.Interval = (TimeInterval)arbHeader[6];
                            message.TotaliserUnits = UnitsEnum.CubicMetre;
                            message.ChannelType = (DataTypeEnum)arbHeader[7];
                            message.ChannelUnits = (UnitsEnum)arbHeader[8];
                        }

                        //Decode adds for flow 
                        if (message.MessageCode == MessageCodes.Flow10BitMessage)
                        {
                            // Byte 6 is split: the low nibble is the interval and the high nibble
                            // is the totaliser unit code.
                            message.Interval = (TimeInterval)(arbHeader[6] & 0x0F);

                            var totalisingUnits = (UnitsEnum)(arbHeader[6] >> 4);

                            // The decoded code is kept only if it appears among the units for
                            // totals; otherwise TotaliserUnits keeps its earlier value, and the
                            // fallback below may then replace it.
                            foreach (var u in Unit.UnitsFromDataType(DataTypeEnum.Totals))
                            {
                                var unit = (UnitsEnum)u;
                                if (unit == totalisingUnits)
                                {
                                    message.TotaliserUnits = totalisingUnits;
                                    break;
                                }
                            }

                            //if any bits are zero, the totaliser has been filled
                            if (((arbHeader[10] & arbHeader[9] & arbHeader[8] & arbHeader[7]) != 0xFF) || ((arbHeader[11] & 3) != 3))
                            {
                                // Bytes 10 down to 7 supply the value from most to least
                                // significant, and the low two bits of byte 11 are ORed in as
                                // well.
                                var totaliserValue = (long)(arbHeader[11] & 3 |
                                                arbHeader[10] << 24 |
                                                arbHeader[9] << 16 |
                                                arbHeader[8] << 8 |
                                                arbHeader[7]);

                                message.TotaliserValue = totaliserValue;

                                // The upper six bits of byte 11 carry the channel unit code, which
                                // is accepted only if it is listed for flow meters.
                                var channelUnits = (UnitsEnum)(arbHeader[11] >> 2);

                                foreach (var u in Unit.UnitsFromDataType(DataTypeEnum.FlowMeter))
                                {
                                    var unit = (UnitsEnum)u;
                                    if (unit == channelUnits)
                                    {
                                        message.ChannelUnits = channelUnits;
                                        break;
                                    }
                                }
                            }

                            // Falls back to millimetres and cubic metres when no recognised unit
                            // was decoded, so flow records always carry units.
                            if (message.ChannelUnits == UnitsEnum.None)
                            {
                                message.ChannelUnits = UnitsEnum.Millimetre;
                            }

                            if (message.TotaliserUnits == UnitsEnum.None)
                            {
                                message.TotaliserUnits = UnitsEnum.CubicMetre;
                            }

                            message.ChannelType = DataTypeEnum.FlowMeter;
                        }

                        //Add the interval to move the time to the next sample
                        message.TimeStamp = message.TimeStamp.Add(message.Interval.ToTimeSpan());
                    }

                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        //Decodes the data values part of the provided binary message
        private static bool DecodeBinaryMessageData(_10BitMessage message, byte[] arbData)
        {
            try
            {
                // Bytes 0 to 7 hold the range as two 4-byte floats in machine byte order.
                float fMin = BitConverter.ToSingle(arbData, 0);
                float fMax = BitConverter.ToSingle(arbData, 4);

                float fTmp;

                // Swapping keeps fMin as the lower bound, so raw 0 always maps to the smaller
                // value.
                if (fMin > fMax)
                {
                    fTmp = fMin;
                    fMin = fMax;
                    fMax = fTmp;
                }

                message.MinValue = fMin;
                message.MaxValue = fMax;

                // Skips the two floats. With 128 data bytes, 120 remain, which is 24 five-byte
                // chunks of 4 values, giving exactly 96 readings. A tail that is not a multiple of
                // 5 would read past the end, throw and return false, leaving any earlier values
                // already written.
                int index = 8;
                int dataIndex = 0;

                while (index < arbData.Length)
                {
                    //Each SMS is split into 5 byte chunks each with 4 10 bit values
                    //We don't directly use the 10 bit values provided by the low level API here instead we convert them into "Real world" values using the conversion given in manual page 9
                    //-
                    //>>>>>>>>>>>>>>>>>>>>>>----*****REAL CONVERSION DEPENDS ON THE UNITS BEING USED - flow capacity vs. water depth
                    //IE Tipping Bucket capactiy is in l/m -but measured in mm of rainfall
                    //Flow is displayed in m3/s - but measured is m3/min
                    //Totaliser is "daily" total measured and stored in m3
                    //Pressure measured = barg - stored = KPag
                    //Battery measured = volts - and stored as %
                    // Depth(Flume and Wier) & Rainfall = mmDepth always stored in mmDepth

                    int value = (arbData[index] << 2) + (arbData[index + 1] >> 6);
                    // Raw 0x3FF (1023) means no reading. Other values scale linearly over 0 to
                    // 1022; for example, with min 0 and max 10.22, raw 511 gives 5.11 and raw 1022
                    // gives the max.
                    message.DataValues[dataIndex] = (value == 0x3FF) ? -9999.99 : (fMin + ((value * (fMax - fMin)) / 0x3FE));

                    value = ((arbData[index + 1] & 0x3F) << 4) + (arbData[index + 2] >> 4);
                    message.DataValues[dataIndex + 1] = (value == 0x3FF) ? -9999.99 : (fMin + ((value * (fMax - fMin)) / 0x3FE));

                    value = ((arbData[index + 2] & 0x0F) << 6) + ((arbData[index + 3] & 0xFC) >> 2);
                    message.DataValues[dataIndex + 2] = (value == 0x3FF) ? -9999.99 : (fMin + ((value * (fMax - fMin)) / 0x3FE));

                    value = ((arbData[index + 3] & 0x03) << 8) + arbData[index + 4];
                    message.DataValues[dataIndex + 3] = (value == 0x3FF) ? -9999.99 : (fMin + ((value * (fMax - fMin)) / 0x3FE));

                    index += 5;
                    dataIndex += 4;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //Decodes the data values part of the provided combined data binary message
        private static bool DecodeCombinedBinaryMessageData(List<_10BitMessage> messages, byte[] arbData)
        {
            try
            {
                //First 12 bits are for flow 
                //4 bits mantissa
                //1 bit sign
                //3 bits exponent
                int rawflowMaxData = ((arbData[0] & 0x0F) << 7) + ((arbData[1] & 0xfe) >> 1);
                // Bit 10 of the 11-bit field is the sign.
                Boolean isnegative = ((rawflowMaxData) & (0x400)) >> 10 == 1;

                float flowMaxValue = 0;
                if (isnegative)
                {
                    // For a negative field, ~((~raw) & 0x7FF) sign-extends the 11 bits into a
                    // negative int. For example, raw 0x7FF becomes -1, giving -1/512. A positive
                    // raw of 0x200 gives 512/512 = 1.0.
                    flowMaxValue = (~((~rawflowMaxData) & (0x07ff))) / (float)512;
                }
                else
                {
                    flowMaxValue = ((rawflowMaxData) & (0x07ff)) / (float)512;
                }


                // The minimum takes bit 0 of byte 1, all of byte 2 and the top 2 bits of byte 3,
                // and uses the same sign rule.
                int rawflowMinData = ((arbData[1] & 0x01) << 10) + (arbData[2] << 2) + ((arbData[3] & 0xC0) >> 6);
                isnegative = ((rawflowMinData) & (0x400)) >> 10 == 1;

                float flowMinValue = 0;
                if (isnegative)
                {
                    flowMinValue = (~((~rawflowMinData) & (0x07ff))) / (float)512;
                }
                else
                {
                    flowMinValue = ((rawflowMinData) & (0x07ff)) / (float)512;
                }



                // Bits 3 to 5 of byte 3 scale both flow bounds by a power of two from 1 to 128.
                int flowScalar = (arbData[3] & 0x38) >> 3;

                flowMaxValue *= ((float)Math.Pow(2, flowScalar));
                flowMinValue *= ((float)Math.Pow(2, flowScalar));

                //Second 12 bits are for pressure 
                //9 bits mantissa
                //0 bit sign
                //3 bits exponent

                float pressureMaxValue =
                    ((((arbData[3] & 0x07) << 5) + ((arbData[4] & 0xF8) >> 3)) / 128F);

                // Each pressure bound is 8 unsigned bits divided by 128. For example, raw 0x80
                // gives 1.0, and a pressure scalar of 2 then makes it 4.0.
                float pressureMinValue =
                    ((((arbData[4] & 0x07) << 5) + ((arbData[5] & 0xF8) >> 3)) / 128F);

                int pressureScalar = arbData[5] & 0x07;

                pressureMaxValue *= ((float)Math.Pow(2, pressureScalar));
                pressureMinValue *= ((float)Math.Pow(2, pressureScalar));

                // Flow readings start after the six range bytes and pressure fills the last 48
                // bytes. With 138 data bytes, flow gets 84 bytes (96 values) and pressure 48 bytes
                // (96 values).
                var flowValues = DecodeCombinedFlowValues(arbData, 6, flowMinValue, flowMaxValue);
                var pressureValues = DecodeCombinedPressureValues(arbData, pressureMinValue, pressureMaxValue);

                // Array.Copy widens float to double element by element. More than 96 values would
                // throw and be reported as false.
                Array.Copy(flowValues.ToArray(), messages[0].DataValues, flowValues.Count);
                Array.Copy(pressureValues.ToArray(), messages[1].DataValues, pressureValues.Count);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Two 4-bit readings per byte, high nibble first, so 48 bytes give 96 values.
        /// </summary>
        private static List<float> DecodeCombinedPressureValues(byte[] arbData, float fltMinPressure, float fltMaxPressure)
        {
            List<float> pressureValues = new List<float>();

            //last 48 bytes are pressure values - 4 bits wide
            for (int index = arbData.Length - 48; index < arbData.Length; index++)
            {
                int iValue = (arbData[index] & 0xF0) >> 4;
                AddPressuereValue(fltMinPressure, fltMaxPressure, pressureValues, iValue);

                iValue = (arbData[index] & 0x0F);
                AddPressuereValue(fltMinPressure, fltMaxPressure, pressureValues, iValue);
            }

            return pressureValues;
        }

        /// <summary>
        /// Every 7 bytes (56 bits) hold eight 7-bit readings. The region between startIndex and the
        /// pressure bytes must be a multiple of 7 bytes for the groups to line up.
        /// </summary>
        private static List<float> DecodeCombinedFlowValues(byte[] arbData, int startIndex, float fltMinFlow, float fltMaxFlow)
        {
            List<float> flowValues = new List<float>();

            //remaining data is flow values
            //7 bits wide, straddling two bytes
            for (int index = startIndex; index < arbData.Length - 48; index++)
            {
                // The masks and shifts walk the bit boundary across each group. iMask1 takes an
                // extra low bit from the current byte each step, while iMask2 and iShift2 take one
                // fewer high bit from the next byte.
                byte iMask1 = 1;
                byte iMask2 = 0xFC;

                int iShift1 = 6;
                int iShift2 = 1;

                // The first reading of a group is the top 7 bits of its first byte.
                int iValue = (arbData[index] >> iShift2);
                iShift2++;

                AddFlowValue(fltMinFlow, fltMaxFlow, flowValues, iValue);


                for (int loop = 2; loop < 8; loop++)
                {
                    // On the first pass this is bit 0 of the current byte shifted up 6, plus the
                    // top 6 bits of the next byte shifted down 2.
                    iValue = ((arbData[index] & iMask1) << iShift1) + ((arbData[index + 1] & iMask2) >> iShift2);

                    iShift2++;
                    iShift1--;

                    AddFlowValue(fltMinFlow, fltMaxFlow, flowValues, iValue);

                    iMask1 <<= 1;
                    iMask1++;

                    // Because iMask2 is a byte, the shift drops the overflow bit: 0xFC becomes
                    // 0xF8, then 0xF0, and so on.
                    iMask2 <<= 1;

                    // The inner loop advances six bytes, and the outer loop's increment then moves
                    // to the first byte of the next group.
                    index++;
                }

                // After six passes iMask1 is 0x7F, so the eighth reading is the low 7 bits of the
                // group's last byte.
                iValue = arbData[index] & iMask1;

                AddFlowValue(fltMinFlow, fltMaxFlow, flowValues, iValue);
            }

            return flowValues;
        }

        private static void AddFlowValue(float fltMinFlow, float fltMaxFlow, List<float> flowValues, int iValue)
        {
            // Raw 127 means no reading. Otherwise 0 to 126 maps linearly onto the range; for
            // example, 63 gives the midpoint.
            if (iValue == 127)
            {
                flowValues.Add(-9999.99f);
            }
            else
            {
                flowValues.Add(fltMinFlow + ((fltMaxFlow - fltMinFlow) * (iValue / 126.0f)));
            }
        }

        private static void AddPressuereValue(float fltMinPressure, float fltMaxPressure, List<float> pressureValues, int iValue)
        {
            // Raw 15 means no reading. Otherwise 0 to 14 maps linearly; for example, 7 gives the
            // midpoint.
            if (iValue == 15)
            {
                pressureValues.Add(-9999.99f);
            }
            else
            {
                pressureValues.Add(fltMinPressure + ((fltMaxPressure - fltMinPressure) * (iValue / 14.0f)));
            }
        }

        //just redirect where we want based on the message type
        private static bool DecodeBinaryData(List<_10BitMessage> a_messages, byte[] a_Data)
        {
            // Only the first record's code is checked, since the header step gives every record
            // the same code.
            if ((a_messages[0].MessageCode == MessageCodes.Flow10BitMessage)
                | (a_messages[0].MessageCode == MessageCodes.Generic10BitMessage))
            {
                return DecodeBinaryMessageData(a_messages[0], a_Data);
            }

            // DecodeSMS ignores the returned flag, so after a failure the records come back with
            // whatever readings were written before the exception.
            return DecodeCombinedBinaryMessageData(a_messages, a_Data);
        }


        /// <summary>
        /// The greedy type group runs up to the last '=' that is still followed by a date, a comma,
        /// a time, a comma and a body.
        /// </summary>
        private static readonly Regex _AlarmRegex = new Regex("d(?<type>.+)=(?<date>.+?),(?<time>.+?),(?<body>.+)");


        /// <summary>
        /// Returns null when the text does not match the pattern or the date and time cannot be
        /// parsed; parse failures are also logged.
        /// </summary>
        internal static Valmebex.Data.Alarm DecodeAlarm(string alarmString)
        {
            //parse the string into somewhere near a datetime object
            Match m = _AlarmRegex.Match(alarmString);

            if (m.Success)
            {
                try
                {
                    string body = m.Groups["body"].Value;

                    // The date must be exactly two-digit day, month and year, and the time must be
                    // 24-hour hours, minutes and seconds; any other form throws into the catch.
                    DateTime recordedTime =
                        DateTime.ParseExact(
                            m.Groups["date"].Value + " " + m.Groups["time"].Value,
                            "ddMMyy HH:mm:ss",
                            CultureInfo.InvariantCulture.DateTimeFormat);

                    var alarm = new Valmebex.Data.Alarm() { Description = body, TimeStamp = recordedTime };

                    return alarm;
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "Failed to parse alarm data: " + alarmString);
                    Log.Error(TAG, ex);
                    return null;
                }
            }
            return null;
        }

        #endregion

    }
}
