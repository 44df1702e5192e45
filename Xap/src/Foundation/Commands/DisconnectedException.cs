/*
 * Exception naming the device that disconnected; its message is empty.
 */
namespace Xap.Foundation.Commands
{
	public class DisconnectedException : XapCommandException
	{
		public XapDevice Device { get; private set; }
		public DisconnectedException(XapDevice device)
			: base(string.Empty, null)
		{
			this.Device = device;
		}
	}
}
