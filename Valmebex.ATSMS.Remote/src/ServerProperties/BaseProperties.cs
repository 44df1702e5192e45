using System;

namespace Valmebex.ATSMS.Remote.ServerProperties
{
	/// <summary>
	/// The gateway's properties as an UpdatePropertiesHandler hands them to a client.
	/// </summary>
	[Serializable]
	public class BaseProperties
	{
	}
}
