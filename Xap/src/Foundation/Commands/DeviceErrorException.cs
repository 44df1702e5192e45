/*
 * Exception for an error a device reports. It keeps the device and the Error record, whose type,
 * prefix, character position and sent command make up the message.
 */
namespace Xap.Foundation.Commands
{
	public class DeviceErrorException : XapCommandException
	{
		public XapDevice Device { get; private set; }
		public Error Error { get; private set; }

		public DeviceErrorException(XapDevice device, Error error)
			: base(string.Format("Error {0} occured at character {2} in {1} command. The command as sent was {3}", error.ErrorType.Value, error.ErrorPrefix.Value, error.CharacterNumber, error.AssociatedCommand), null)
		{
			this.Error = error;
			this.Device = device;
		}

	}
}
