using System.Collections.Generic;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote.Commands
{
	/// <summary>
	/// The calls a client makes on the gateway server over remoting.
	/// </summary>
	public interface IServerCommands
	{
		/// <summary>
		/// One page of a queue, holding only the messages for which the XPath expression is true
		/// on the message's XML; an empty expression keeps them all.
		/// </summary>
		List<ATSMSMessage> GetMessages(PageInfo pageInfo, string xPath);

		/// <summary>
		/// From now on the server pushes new messages to client under name, until Unregister.
		/// </summary>
		void Register(string name, IClientCommands client);

		void Unregister(string name);

		/// <summary>
		/// The messages of msgs (found by ID) in the queue of type move to newStatus.
		/// </summary>
		void SMSStatusChanged(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus);
	}

	/// <summary>
	/// The calls the gateway server makes back on a registered client.
	/// </summary>
	public interface IClientCommands
	{
		void SMSMessage(ATSMSMessage.MessageType type, ATSMSMessage msg);

		/// <summary>
		/// Several messages at once; total is how many the queue holds now.
		/// </summary>
		void SMSMessages(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int total);
	}
}
