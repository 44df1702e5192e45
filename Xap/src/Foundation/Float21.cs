using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xap.Foundation
{
    /// <summary>
    /// Defines the Float21 data type within the XAP system.  It is internally stored as a 21-Bit floating
    /// point value within a 32-bit unsigned integer for interoperability with existing legacy XAP operations.
    /// </summary>
    public struct Float21
    {
        /// <summary>
        /// Bit layout: bits 0 to 13 hold the fraction, bits 14 to 19 the biased exponent (bias 31),
        /// and bit 20 the sign. Exponent 63 with a non-zero low part is not a number.
        /// </summary>
        private uint m_Value;

        private static string NaN_HEX_STRING = "FFFF0F";

        private static string NaN_ASCII_STRING = "ïïo";

        /// <summary>
        /// A Float21 which is not a valid float value.
        /// </summary>
        public static Float21 NaN = FromHex(NaN_HEX_STRING);

        /// <summary>
        /// This Float21 value represents the minimum float value.
        /// </summary>
        public static Float21 MIN_VALUE = FromFloat(float.Parse("-4.29E9", System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

        /// <summary>
        /// This Float21 value represents the maximum float value.
        /// </summary>
        public static Float21 MAX_VALUE = FromFloat(float.Parse("4.29E9", System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

        #region properties
        /// <summary>
        /// Denotes whether the Float21 value is negative based on its sign bit.
        /// </summary>
        public bool IsNegative
        {
            get
            {
                return GetSign(m_Value) != 0;
            }
        }

        /// <summary>
        /// Provides the exponent value of this Float21 value.
        /// </summary>
        public int Exponent
        {
            get
            {
                var bytes = BitConverter.GetBytes(((this.m_Value >> 14) & 63));
                var value = BitConverter.ToInt32(bytes, 0);
                return value;
            }
        }

        /// <summary>
        /// Provides the mantissa of this Float21 value.
        /// </summary>
        public ushort Mantissa
        {
            get
            {
                return (ushort)(this.m_Value & 16383);
            }
        }

        /// <summary>
        /// Denotes whether the Float21 value is a valid float value.
        /// </summary>
        public bool IsValidValue
        {
            get
            {
                return !(Exponent == 63 && Mantissa > 0);
            }
        }

        #endregion
        #region constructor

        /// <summary>
        /// Creates a new Float21 value taking a decoded value from presented.
        /// </summary>
        /// <param name="value">The value to encode.</param>
        public Float21(uint value)
        {
            this.m_Value = value;
        }

        /// <summary>
        /// Creates a new Float21 value taking an encoded value of bytes.
        /// </summary>
        /// <param name="value">The value to decode.</param>
        public Float21(byte[] value)
        {
            // Only the first three bytes are used, little-endian. Any extra bytes are ignored by
            // ToUInt32.
            if (value.Length < 3)
                throw new IndexOutOfRangeException("3 bytes expected by Float21");

            List<byte> bytes = new List<byte>(value);
            bytes.Add(0);

            this.m_Value = BitConverter.ToUInt32(bytes.ToArray(), 0);
        }

        /// <summary>
        /// Creates a new Float21 value taking a decoded float presented.
        /// </summary>
        /// <param name="value">The float to encode.</param>
        public Float21(float value)
        {
            uint num = 0;

            var dataWord = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

            // Binary magic follows
            int dataExp = ((int)(dataWord >> 0x17) & 0xff) - 127;
            if (dataExp == -127)
            {
                num = 0;
            }
            else if (dataExp < -30)
            {
                if (value < 0)
                    value = -value;
                value = (value * 17592186000000f);

                // Underflows to 0                
                num = (uint)value;
            }
            else if (dataExp > 31)
            {
                // Saturates to max 
                num = 0xFC000;			// Mantissa exponent with sign bits masked
            }
            else
            {
                num = (uint)((dataExp + 31) << 14);
                num |= ((dataWord >> 9) & 0x3fff);
            }

            // The sign is taken from the IEEE word, so it is set in every branch, including zero
            // and saturation.
            if ((dataWord & 0x80000000) != 0)
            {	// Negative values - set sign bit
                num |= 0x100000;
            }

            this.m_Value = num;
        }

        /// <summary>
        /// Creates a new Float21 using the character based presentation of this Float21 given the
        /// type of character representation.
        /// </summary>
        /// <param name="value">The characters representing this float.</param>
        /// <param name="dataType">The character type to which the data presented should be based from.</param>
        public Float21(string value, Float21DataType dataType)
        {
            this.m_Value = 0;
            switch (dataType)
            {
                case Float21DataType.HexCharacters:
                    DecodeHex(value);
                    break;
                case Float21DataType.ASCIICharacter:
                    DecodeAscii(value);
                    break;
            }
        }

        #endregion
        #region encoding/decoding methods

        /// <summary>
        /// Decodes an ASCII presented value into this Float21 object.  The format in which this
        /// is encoded is such that a 7-Bit, then an 8-Bit, then a 6-Bit value are concatenated
        /// together as a 21-Bit representation in 3 ASCII bytes. (the bits are not fully defined
        /// in the bit encoding datablock by not in the ASCII encoding)
        /// </summary>
        /// <param name="value">The string of 3 ASCII characters that comprise this Float21 value.</param>
        private void DecodeAscii(string value)
        {
            // Each character carries 7 bits, least significant group first. A code below 112 has
            // 48 subtracted and anything else has 112 subtracted, which reverses ToASCII.
            if (value.Length < 3)
                throw new IndexOutOfRangeException("3 ASCII characters expected by Float21");

            // Latin-1 maps each character to the byte of the same code, which is what ToASCII
            // produced; Encoding.Default follows the machine's code page (UTF-8 under Mono).
            var bytes = System.Text.Encoding.GetEncoding(28591).GetBytes(value);

            var result = 0U;
            for (int i = 2; i >= 0; i--)
            {
                result <<= 7;
                if (bytes[i] < 112)     // Chars < 112 map to bit range 0 - 63
                    result |= (byte)(bytes[i] - 48);
                else
                    result |= (byte)(bytes[i] - 176 + 64); // Chars > 112 map to bit range 64 - 127
            }
            this.m_Value = result;
        }

        /// <summary>
        /// Decodes the presented 6 Hex character string and sets its internal value to this float object.
        /// </summary>
        /// <param name="hexString"></param>
        private void DecodeHex(string hexString)
        {
            // The six hex digits are read as bytes in little-endian order. For example, "002008"
            // gives 0x082000.
            if (hexString.Length < 6)
                throw new IndexOutOfRangeException("6 hex characters expected by Float21");

            List<byte> bytes = new List<byte>()
            {
                byte.Parse(hexString.Substring(0,2),NumberStyles.HexNumber),
                byte.Parse(hexString.Substring(2,2),NumberStyles.HexNumber),
                byte.Parse(hexString.Substring(4,2),NumberStyles.HexNumber),
                0
            };

            this.m_Value = BitConverter.ToUInt32(bytes.ToArray(), 0);
        }

        /// <summary>
        /// Converts and returns this Float21 value alias into the equivalent
        /// decimal floating point value.
        /// </summary>
        /// <returns></returns>
        private float ToFloat()
        {
            if (!IsValidValue)
                return float.NaN;

            var value = this.m_Value;
            UInt32 dataExp = GetExponent(value);
            UInt32 dataSign = GetSign(value);
            float decodedValue = (float)GetFraction(value);	// float value range 

            // Exponent 0 is scaled as 2^-30 times the fraction over 0x4000, with no implicit
            // leading 1.
            if (dataExp == 0x00000000)		// Special case denormalised and zero 
            {
                // Correct exponent and remove implicit bit 
                decodedValue *= (float)((Math.Pow(2, -30) / 0x4000));
            }
            else if (dataExp == 0x0000003F)
            {	// Special case exception 
                decodedValue = float.MaxValue;
            }
            else
            {								// Normalised absolute value 
                // Set implicit bit and extract binary exponent
                decodedValue = (1.0f + decodedValue / 0x4000) * ((float)Math.Pow(2, (double)dataExp - 31));
            }

            if (dataSign != 0x00000000)
                return (-1) * decodedValue;				// Negative if sign bit set 

            return decodedValue;
        }

        /// <summary>
        /// Converts and returns this value to its equivalent 21-Bit (3 Byte) ASCII character
        /// representation.  The individual bits are not built into a defined 21-Bit channel
        /// encoding datablock (not used across the RF), but a channel representation as encoded
        /// in the ASCII based system.
        /// </summary>
        /// <returns></returns>
        private string ToASCII()
        {
            if (!IsValidValue)
                return NaN_ASCII_STRING;

            // Splits the value into three 7-bit groups, lowest first. Values below 64 move up by
            // 48 and the rest by 112, so each group lands on a character code.
            ushort[] asciis = new ushort[]{
                (ushort)(m_Value & 0x7f),
                (ushort)((m_Value >> 7 )& 0x7f),
                (ushort)((m_Value >> 14)& 0x7f)
            };

            var result = string.Empty;
            for (int i = 0; i <= 2; i++)
            {
                if (asciis[i] < 64)			// +48 for upper 5 bits for 0 to 9 and @ to O
                    asciis[i] += 48;
                else                        // +112 for upper 5 bits for P to DEL
                    asciis[i] += 112;

                result += BitConverter.ToChar(BitConverter.GetBytes(asciis[i]), 0);


            }

            return result;
        }

        /// <summary>
        /// Returns this float as the 6 hex characters which represent this 21-Bit field.
        /// </summary>
        /// <returns></returns>
        private string ToHex()
        {
            if (!IsValidValue)
                return NaN_HEX_STRING;

            var temp = m_Value;

            // The top byte is dropped and the low three are reversed, then hex printed. The output
            // is the little-endian byte order, so 0x82000 prints "002008", which is what DecodeHex
            // expects.
            var bytes = new List<Byte>(BitConverter.GetBytes(temp));
            bytes.RemoveAt(3);
            bytes.Reverse();
            bytes.Insert(3, 0);

            temp = BitConverter.ToUInt32(bytes.ToArray(), 0);
            return temp.ToString("X6");
        }

        #endregion
        #region bitmask and shifting

        private static UInt32 GetExponent(UInt32 value)
        {
            var result = ((value >> 14) & 0x3f);
            return result;
        }

        private static UInt32 GetSign(UInt32 value)
        {
            var result = (value & 0x100000);
            return result;
        }

        private static UInt32 GetFraction(UInt32 value)
        {
            value = (value & 16383);
            return value;
        }
        #endregion
        #region static helper operators
        /// <summary>
        /// Constructs a new instance of the Float21 value given only the bytes that represent only
        /// the least significant 3 bytes of this generally 4-byte float.
        /// </summary>
        /// <param name="bytes">The 3 bytes to build the float.</param>
        /// <returns></returns>
        public static Float21 FromBytes(byte[] bytes)
        {
            return new Float21(bytes);
        }

        /// <summary>
        /// Constructs a new instance of the Float21 value given only the hexadecimal character
        /// string that represents this float.
        /// </summary>
        /// <param name="hexCharacters">The 6-hex character string representation of this Float21.</param>
        /// <returns></returns>
        public static Float21 FromHex(string hexCharacters)
        {
            return new Float21(hexCharacters, Float21DataType.HexCharacters);
        }

        /// <summary>
        /// Constructs a new instance of the Float21 value given only the ASCII character
        /// string that represents this float.
        /// </summary>
        /// <param name="ascii">The 3-ASCII character string representation of this Float21.</param>
        /// <returns></returns>
        public static Float21 FromASCII(string ascii)
        {
            return new Float21(ascii, Float21DataType.ASCIICharacter);
        }

        /// <summary>
        /// Constructs a new instance of the Float21 value given only a presented decoded
        /// float value to be internally encoded by this Float21 value.
        /// </summary>
        /// <param name="value">The raw decoded float value.</param>
        /// <returns></returns>
        public static Float21 FromFloat(float value)
        {
            return new Float21(value);
        }
        #endregion
        #region overriden methods

        /// <summary>
        /// Provides the encoded character based on the data type given its encoding data type.
        /// </summary>
        /// <param name="type">The encoding type (hex or ascii) to use in representing this Float21.</param>
        /// <returns></returns>
        public string ToString(Float21DataType type)
        {
            if (type == Float21DataType.ASCIICharacter)
                return ToASCII();
            return ToHex();
        }

        /// <summary>
        /// Converts the numeric value of this Float21 to its equivalent string representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToFloat().ToString();
        }

        /// <summary>
        /// Converts the numeric value of this Float21 to its equivalent string representation
        /// using a formatting function.
        /// </summary>
        /// <param name="format">The format of this Float21.</param>
        /// <returns></returns>
        public string ToString(string format)
        {
            return ToFloat().ToString(format);
        }

        /// <summary>
        /// Converts the numeric value of this Float21 to its equivalent string representation .
        /// </summary>
        /// <param name="provider">An object that supplies culture-specific formatting information.</param>
        /// <returns></returns>
        public string ToString(IFormatProvider provider)
        {
            return ToFloat().ToString(provider);
        }

        /// <summary>
        /// Converts the numeric value of this Float21 to its equivalent string representation
        /// using a formatting function and an object that supplies culture-specific formatting
        /// information.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider provider)
        {
            return ToFloat().ToString(format, provider);
        }

        /// <summary>
        /// Returns the internally stored value of this Float21 as a 32-bit unsigned integer.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return m_Value.GetHashCode();
        }
        #endregion
        #region object overloaded operators

        /// <summary>
        /// Returns the 32-bit unsigned integer representation of this Float21.
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator uint(Float21 value)
        {
            return value.m_Value;
        }

        /// <summary>
        /// Returns the float representation of this Float21.
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator float(Float21 value)
        {
            return value.ToFloat();
        }

        /// <summary>
        /// Returns the float representation of this Float21.
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator double(Float21 value)
        {
            return Convert.ToDouble(value.ToFloat());
        }

        /// <summary>
        /// Provides the equality operator of the given Float21 value.
        /// </summary>
        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>
        public static bool operator ==(Float21 f1, Float21 f2)
        {
#pragma warning disable RECS0092 // Convert field to readonly
            // Equality compares the raw bits, not the decoded float.
            return f1.m_Value == f2.m_Value;
#pragma warning restore RECS0092 // Convert field to readonly
        }

        /// <summary>
        /// Provides the comparison operator of object in relation to this Float21 value.
        /// If the obj given is an instance of Float21 then they are compared in Float21 == operation.
        /// Otherwise use the standard object comparison operation.
        /// </summary>
        /// <param name="obj">The other object to compare with.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is Float21)
            {
                return ((Float21)obj) == this;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Provides the inequality operator of the given Float21 value.
        /// </summary>
        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>
        public static bool operator !=(Float21 f1, Float21 f2)
        {
#pragma warning disable RECS0092 // Convert field to readonly
            return f1.m_Value != f2.m_Value;
#pragma warning restore RECS0092 // Convert field to readonly
        }

        #endregion
    }
}
