/*
 * Presents a hexadecimal field as a MessageTypeCode, so the code travels as hex text.
 */
namespace Xap.Foundation.Commands.Fields
{
	public class FieldSMSMessageType : FieldHex
	{
		public new MessageTypeCode Value
		{
			get
			{
				return (MessageTypeCode)base.Value;
			}
			set
			{
				base.Value = (int)value;
			}
		}

        public FieldSMSMessageType() 
            : base()
		{
		}

		/// <summary>
		/// The given code is set and accepted through the base constructor, so the field starts
		/// unchanged.
		/// </summary>
		public FieldSMSMessageType(MessageTypeCode messageType) : base((int)messageType)
		{
		}
	}
}
