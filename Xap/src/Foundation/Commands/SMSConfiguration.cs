/*
 * "SMSC" command with five string fields: three host numbers followed by two alarm numbers, each
 * read by its position.
 */
using Xap.Foundation.Commands.Fields;
namespace Xap.Foundation.Commands
{
	public class SMSConfiguration : XapCommand
	{
		public FieldString HostNumber1 { get { return Fields[0] as FieldString; } }
		public FieldString HostNumber2 { get { return Fields[1] as FieldString; } }
		public FieldString HostNumber3 { get { return Fields[2] as FieldString; } }

		public FieldString AlarmNumber1 { get { return Fields[3] as FieldString; } }
		public FieldString AlarmNumber2 { get { return Fields[4] as FieldString; } }

		public SMSConfiguration()
			: base("SMSC", "#", "d")
		{
			// Each field starts as an empty string, so it holds a value before any parse.
			Fields.Add(new FieldString(string.Empty));
			Fields.Add(new FieldString(string.Empty));
			Fields.Add(new FieldString(string.Empty));
			Fields.Add(new FieldString(string.Empty));
			Fields.Add(new FieldString(string.Empty));
		}
	}
}
