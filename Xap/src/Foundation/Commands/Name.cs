/*
 * "NAME" command carrying one string field, the site name, at position 0.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
	public class Name : XapCommand
	{
		public FieldString SiteName { get { return Fields[0] as FieldString; } }
		

		public Name()
			: base("NAME", "#", "d")
		{
			this.Fields.Add(new FieldString());
		}
	}
}
