using System;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Event data of a site, as handed to IRemoteDatabaseServer.SaveEventData.
	/// </summary>
	public class EventData
	{
	}

	/// <summary>
	/// Arguments of GapsEventHandler.
	/// </summary>
	public class GapsEventArgs : EventArgs
	{
	}
}
