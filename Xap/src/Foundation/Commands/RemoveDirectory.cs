/*
 * Builds an RMDIR command carrying a directory string at field index 0 and a remove-children flag
 * at index 1, which the properties read back.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
	public class RemoveDirectory : XapCommand
	{
		public FieldString Directory { get { return Fields[0] as FieldString; } }
		public FieldFlag RemoveChildren { get { return Fields[1] as FieldFlag; } }

		public RemoveDirectory(string sendPrefix, string receivePrefix)
			: this(sendPrefix, receivePrefix, "", false)
		{
		}

		public RemoveDirectory(string sendPrefix, string receivePrefix, string directory, bool removeChildren)
			: base("RMDIR", sendPrefix, receivePrefix)
		{
			// Add order must match the getters' indexes; swapping them would make each `as` cast
			// return null.
			Fields.Add(new FieldString(directory));
			Fields.Add(new FieldFlag(removeChildren));
		}
	}
}
