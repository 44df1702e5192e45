/*
 * Holds an optional Float21 whose text form depends on the input character type given at
 * construction: hexadecimal characters or ASCII characters.
 */
using System;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldNullableFloat21 : Field<Nullable<Float21>>
    {
        private Float21DataType m_InputCharacterType;

        /// <summary>
        /// The parameterless constructor leaves the input type at its enum default.
        /// </summary>
        public FieldNullableFloat21()
            : base()
        {
        }

        public FieldNullableFloat21(Float21DataType inputCharacterType)
            : this()
        {
            m_InputCharacterType = inputCharacterType;
        }


        public new Nullable<Float21> Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
            }
        }

        public new Nullable<Float21> OriginalValue
        {
            get
            {
                return base.OriginalValue;
            }
        }

        protected override bool OnParse(string strField)
        {
            try
            {
                // A type that matches neither case leaves Value unchanged but still returns true;
                // any exception from the conversions returns false.
                switch(m_InputCharacterType)
                {
                    case Float21DataType.HexCharacters:
                        Value = Float21.FromHex(strField);
                        break;
                    case Float21DataType.ASCIICharacter:
                        Value = Float21.FromASCII(strField);
                        break;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        protected override string OnToString()
        {
            // Null serialises as an empty string, and every type other than hexadecimal is written
            // in ASCII form.
            if (Value != null)
            {
                switch (m_InputCharacterType)
                {
                    case Float21DataType.HexCharacters:
                        return Value.Value.ToString(Float21DataType.HexCharacters);
                    default:
                        return Value.Value.ToString(Float21DataType.ASCIICharacter); 
                }
            }
            return string.Empty;
        }

        protected override bool OnHasChanges()
        {
            Nullable<Float21> f1 = Value;
            Nullable<Float21> f2 = OriginalValue;
            // Counts as changed when exactly one side is null, or when both hold values that
            // differ; two nulls count as unchanged.
            return ((f1 == null) != (f2 == null)) || ((f1 != null) && ((Float21)f1 != (Float21)f2));

        }
    }
}
