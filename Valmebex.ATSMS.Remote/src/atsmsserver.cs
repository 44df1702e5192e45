/*
 * Declares the assembly version and the shared contracts of the remote SMS server namespace: an
 * interface for reading and writing objects as XML, and the delegate signatures for events that
 * report server messages, modem and network state, SMS traffic, status changes, property updates
 * and archiving.
 */
[assembly: global::System.Reflection.AssemblyVersionAttribute("2.0.21.0")]

namespace Valmebex.ATSMS.Remote
{
	public interface IPersistXML
	{
		bool Load(global::System.Xml.XmlReader xmlReader);
		/// <summary>
		/// The new node is handed back through the out parameter, separately from the bool result.
		/// </summary>
		bool Save(global::System.Xml.XmlElement xmlElementParent, out global::System.Xml.XmlNode newnode);
		string XMLElementTag();
	}

	public delegate void MessageHandler(global::Valmebex.ATSMS.Remote.ServerMessage msg);

	public delegate void ModemStatusChangedHandler(string status);

	public delegate void NetworOperatorChangedHandler(string operatorName);

	public delegate void RegistrationStatusChangedHandler(string status, bool isRegistered);

	public delegate void SMSMessageHandler(global::Valmebex.ATSMS.Remote.SMS.ATSMSMessage.MessageType type, global::Valmebex.ATSMS.Remote.SMS.ATSMSMessage msg);

	/// <summary>
	/// One call covers a whole list of messages, all given the same message type and new status.
	/// </summary>
	public delegate void SMSStatusChangedHandler(global::Valmebex.ATSMS.Remote.SMS.ATSMSMessage.MessageType type, global::System.Collections.Generic.List<global::Valmebex.ATSMS.Remote.SMS.ATSMSMessage> msgs, global::Valmebex.ATSMS.Remote.SMS.ATSMSMessage.MessageStatus newStatus);

	public delegate void SignalStrengthChangedHandler(float signal);

	public delegate void UpdatePropertiesHandler(global::Valmebex.ATSMS.Remote.ServerProperties.BaseProperties properties);

	public delegate void ArchiveSMSMessageHandler(string filename, global::Valmebex.ATSMS.Remote.SMS.ATSMSMessage.MessageType type, global::Valmebex.ATSMS.Remote.SMS.ATSMSMessage msg);
}
