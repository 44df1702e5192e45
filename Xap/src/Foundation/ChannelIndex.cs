using System;
using System.Text.RegularExpressions;

namespace Xap.Foundation
{
    /// <summary>
    /// Event args for when the shadow channel changes
    /// </summary>
    public class ShadowChannelChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the new active channel
        /// </summary>
        public Channel NewChannel { get; set; }

        /// <summary>
        /// Gets or sets the previous channel
        /// </summary>
        public Channel OldChannel { get; set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newChannel">The new active channel</param>
        /// <param name="oldChannel">The old channel</param>
        public ShadowChannelChangedEventArgs(Channel newChannel, Channel oldChannel)
            : base()
        {
            this.NewChannel = newChannel;
            this.OldChannel = oldChannel;
        }
    }

    /// <summary>
    /// Allows other classes to uniquely identify channels with a generic object.
    /// Provides equality comparison between indentifiers.
    /// </summary>
    public class ChannelIndex
    {
        /// <summary>
        /// Regular expression used when the ChannelIndex is created from string
        /// </summary>
        private static Regex regex = new Regex(string.Format("^(?<{0}>[A-Za-z]+)(?<{1}>\\d+)(?<{2}>[A-Za-z])?$", channelType, index, subchannel));
        /// <summary>
        /// Group names used by the regex above; a rename must keep both places in step.
        /// </summary>
        private const string channelType = "channelType";
        private const string index = "index";
        private const string subchannel = "subchannel";

        /// <summary>
        /// Create a new ChannelIndex from a Byte value
        /// </summary>
        /// <param name="ID">The Byte value</param>
        /// <returns>The new ChannelIndex</returns>
        public static ChannelIndex FromByte(byte ID)
        {
            try
            {
                // The top two bits are cast straight to ChannelType (0x00, 0x40 or 0x80); bit 5
                // is the sub channel.
                ChannelType type = (ChannelType)(ID & 0xC0);
                // Only the low three bits carry the number, so channel numbers range 0 to 7; bit 3
                // is the derived flag.
                int channelIndex = (ID & 0x7);
                bool isDerived = Convert.ToBoolean((ID >> 3) & 0x01);
                // Bit 5 is cast to SubChannel, so only the values 0 and 1 can come back from a
                // byte.
                SubChannel subChannel = (SubChannel)((ID >> 5) & 0x01);

                // The enum casts never throw, so null here can only come from the constructor.
                return new ChannelIndex(channelIndex, type, subChannel, isDerived);
            }
            catch { return null; }
        }

        /// <summary>
        /// Create a new ChannelIndex from a String value
        /// </summary>
        /// <param name="newID">The String value</param>
        /// <returns>The new ChannelIndex</returns>
        public static ChannelIndex FromString(string newID)
        {
            ChannelType type = ChannelType.Serial;
            SubChannel subChannel = SubChannel.None;
            bool derived = false;

            // A null argument makes Match throw rather than return null; a string that does not
            // match returns null.
            Match m = regex.Match(newID);
            if (m.Success)
            {
                // An unknown letter prefix such as "X1" still matches the pattern and falls back
                // to a non-derived Serial channel.
                switch (m.Groups[channelType].Value)
                {
                    case "D":
                        type = ChannelType.Digital;
                        break;
                    case "A":
                        type = ChannelType.Analogue;
                        break;
                    case "S":
                        type = ChannelType.Serial;
                        break;
                    // Two-letter prefixes need their own cases because the pattern's letter group
                    // takes every leading letter.
                    case "DS":
                        type = ChannelType.Serial;
                        derived = true;
                        break;
                    // "R" is the derived digital prefix and must stay in step with ToString.
                    case "R":
                        type = ChannelType.Digital;
                        derived = true;
                        break;
                    case "DA":
                        type = ChannelType.Analogue;
                        derived = true;
                        break;
                }

                // A digit run too long for an int makes Parse throw an OverflowException.
                int channelIndex = int.Parse(m.Groups[index].Value);
                // The suffix is parsed ignoring case, so "D1a" and "D1A" give the same index; a
                // letter that is not a SubChannel name throws.
                if (m.Groups[subchannel].Success) subChannel = (SubChannel)(Enum.Parse(typeof(SubChannel), m.Groups[subchannel].Value, true));

                return new ChannelIndex(channelIndex, type, subChannel, derived);
            }

            return null;
        }

        /// <summary>
        /// Gets the display name of the channel. This requires context of the channel to generate e.g. Digital 1A
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The resource key is built from the enum name, e.g. "sChannelType_Digital", so
                // renaming an enum member needs a matching resource.
                string type = Language.ResourceManager.GetString(string.Format("sChannelType_{0}", ChannelType));
                return string.Format("{0} {1}{2}", type, ChannelNumber, SubChannel == SubChannel.None ? string.Empty : SubChannel.ToString().ToLower());
            }
        }

        /// <summary>
        /// Gets the index of the channel
        /// </summary>
        public int ChannelNumber { get; private set; }

        /// <summary>
        /// Gets the sub channel of the channel
        /// </summary>
        public SubChannel SubChannel { get; private set; }

        /// <summary>
        /// Gets the type of the channel
        /// </summary>
        public ChannelType ChannelType { get; private set; }

        /// <summary>
        /// Gets a value indicating if the channel is derived
        /// </summary>
        public bool IsDerived { get; private set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="a_channelNumber">Index of the channel of a specific type. E.g, is the second analogue channel</param>
        /// <param name="a_type">The type of channel</param>
        /// <param name="a_subChannel">A sub channel identifier</param>
        /// <param name="isDerived">Is the channel a derived channel</param>
        public ChannelIndex(int a_channelNumber, ChannelType a_type, SubChannel a_subChannel = SubChannel.None, bool isDerived = false)
        {
            // sub channels are only valid with digital and serial
            SubChannel = SubChannel.None;
            this.IsDerived = isDerived;
            this.ChannelType = a_type;
            this.ChannelNumber = a_channelNumber;
            // For analogue channels the sub channel is dropped, so "A1b" parses to the same index
            // as "A1".
            if (this.ChannelType != ChannelType.Analogue) this.SubChannel = a_subChannel;
        }

        /// <summary>
        /// The string identifier for the object
        /// </summary>
        /// <returns>A unique string identifier</returns>
        public override string ToString()
        {
            // need to add sub channel if required
            string sub = string.Empty;
            // The suffix is written in lower case, e.g. Digital 2 sub channel A gives "D2a".
            if (SubChannel != SubChannel.None) sub = SubChannel.ToString().ToLower();

            string channelType = string.Empty;
            if (IsDerived)
            {
                switch (ChannelType)
                {
                    case ChannelType.Digital:
                        channelType = "R";
                        break;
                    case ChannelType.Analogue:
                        channelType = "DA";
                        break;
                    case ChannelType.Serial:
                        channelType = "DS";
                        break;
                }
            }
            else
            {
                switch (this.ChannelType)
                {
                    case ChannelType.Digital:
                        channelType = "D";
                        break;
                    case ChannelType.Analogue:
                        channelType = "A";
                        break;
                    case ChannelType.Serial:
                        channelType = "S";
                        break;
                }
            }

            return string.Format("{0}{1}{2}", channelType, ChannelNumber, sub);
        }

        /// <summary>
        /// Cast the ChannelIndex object to Byte
        /// </summary>
        /// <returns>The Byte value</returns>
        public Byte ToByte()
        {
            // Numbers above 7 lose their high bits, e.g. 9 is stored as 1.
            Byte instance = (Byte)(ChannelNumber & 0x7);
            instance |= (byte)(ChannelType);
            // Bit 3 holds the derived flag, matching FromByte.
            instance = (byte)(instance | ((Convert.ToByte(IsDerived)) << 3));
            if (SubChannel != SubChannel.None)
            {
                // The sub channel value is shifted to bit 5, so only a value of 1 survives
                // FromByte.
                instance = (byte)(instance | (((byte)SubChannel) << 5));
            }

            return instance;
        }

        /// <summary>
        /// Allows the ChannelIndex (or the types derived from it), to check for value
        /// equality. Fallback refers to the base implementation of Equals
        /// </summary>
        /// <param name="obj">The Object it check against</param>
        /// <returns>The evaluation result of Equals</returns>
        public override bool Equals(object obj)
        {
            if (obj is ChannelIndex)
            {
                ChannelIndex channelID = (ChannelIndex)obj;
                // IsDerived is compared too, so D1 and R1 differ here just as their hash codes do.
                return channelID.ChannelNumber == ChannelNumber && channelID.ChannelType == ChannelType && channelID.SubChannel == SubChannel && channelID.IsDerived == IsDerived;
            }

            // A non-ChannelIndex argument falls back to reference equality and is always false.
            return base.Equals(obj);
        }

        /// <summary>
        /// Evaluates the HashCode of the ChannelIndex using its string representation
        /// </summary>
        /// <returns>A hash code. Equals values will result in equal hash codes</returns>
        public override int GetHashCode()
        {
            // Hashing the string keeps equal indexes together only while ToString writes the same
            // text for them.
            return this.ToString().GetHashCode();
        }
    }
}
