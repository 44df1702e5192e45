/*
 * Wraps an AnalogueChannelCapability enum value so it can carry a localized description, a
 * matching electrical unit and equality by value. Implicit conversions in both directions let the
 * wrapper and the bare enum be used in place of each other, and every conversion to the wrapper
 * builds a new instance. ToString and Description both go through GetDescription. GetDescription
 * looks up a resource keyed on the enum name and falls back to an upper-cased placeholder.
 */
using System;
using System.Text;
using Valmebex.Data;
using Valmebex.Utilities;
using Unit=Valmebex.Data.Unit;

namespace Xap.Foundation
{
    public class AnalogueChannelCapabilityType
    {
        /// <summary>
        /// Chains to the enum constructor with None, so a fresh instance reports None and a
        /// default-constructed Unit.
        /// </summary>
        public AnalogueChannelCapabilityType()
            : this(AnalogueChannelCapability.None)
         {
        }

        AnalogueChannelCapability _capabilityType = AnalogueChannelCapability.None;

        public AnalogueChannelCapabilityType(AnalogueChannelCapability type)
        {
            _capabilityType = type;
        }

        public AnalogueChannelCapability Enum
        {
            get { return _capabilityType; }
            set
            {
                _capabilityType = value;
            }
        }

        public string Description
        {
            get { return GetDescription(); }
        }

        /// <summary>
        /// Get the electrical units based on Enum value
        /// </summary>
        public Unit ElectricalUnits
        {
            get
            {
                // Only Current, Voltage and MilliVolt map to a unit; None and every other value
                // get a default-constructed Unit.
                switch (Enum)
                {
                    case AnalogueChannelCapability.Current:
                        return new Unit(UnitsEnum.Ampere);
                    case AnalogueChannelCapability.Voltage:
                        return new Unit(UnitsEnum.Volt);
                    case AnalogueChannelCapability.MilliVolt:
                        return new Unit(UnitsEnum.MilliVolt);

                    default:
                        return new Unit();
                }
            }
        }

        public string GetDescription()
        {
            return GetDescription(System.Globalization.CultureInfo.CurrentUICulture);
        }

        public string GetDescription(System.Globalization.CultureInfo culture)
        {
            // The key is "AnalogueChannelCapability_" plus the enum name; for example, Voltage
            // looks up "AnalogueChannelCapability_Voltage" in the given culture.
            string result = Language.ResourceManager.GetString(String.Format("AnalogueChannelCapability_{0}", Enum.ToString()), culture);

            // A missing or empty resource yields the upper-cased enum name in angle brackets, for
            // example "<VOLTAGE>", so an untranslated value still shows text.
            if (String.IsNullOrEmpty(result))
                return "<" + Enum.ToString().ToUpper() + ">";

            return result;
        }


        #region Implicit operators

        /// <summary>
        /// Converts AnalogueChannelCapabilityType to AnalogueChannelCapability
        /// </summary>
        public static implicit operator AnalogueChannelCapability(AnalogueChannelCapabilityType value)
        {
            return value.Enum;
        }


        /// <summary>
        /// Converts AnalogueChannelCapability to AnalogueChannelCapabilityType
        /// </summary>
        public static implicit operator AnalogueChannelCapabilityType(AnalogueChannelCapability value)
        {
            // Each conversion allocates a new wrapper, but Equals and GetHashCode compare only
            // Enum, so two such wrappers compare equal.
            return  new AnalogueChannelCapabilityType(value);
        }
        #endregion

        #region Overriden
        public override string ToString()
        {
            return Description;
        }

        public override bool Equals(object obj)
        {

            if (obj == null)
                return false;

            // Two wrappers are equal when they hold the same enum value; any other object,
            // including a boxed AnalogueChannelCapability, goes to object.Equals without
            // unwrapping.
            if (obj is AnalogueChannelCapabilityType)
            {
                return Enum == (obj as AnalogueChannelCapabilityType).Enum;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the enum alone, consistent with Equals, so equal wrappers give equal hash
            // codes.
            return Enum.GetHashCode();
        }
#endregion
    }
}
