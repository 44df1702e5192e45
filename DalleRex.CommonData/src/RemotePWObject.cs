#region Using Directives
using System;
using System.Collections;
using System.Windows.Forms;
#endregion

namespace DalleRex.CommonData
{
	/// <summary>
	/// A site object whose data is not held locally; every data query is forwarded to the callback
	/// given at construction, which must not be null when Data, DataCollection or ContainsData are
	/// called.
	/// </summary>
	[Serializable()]
	public class RemotePWObject : BasePWObject 
	{
		private EventDataBlockTypes m_EventDataBlockType = EventDataBlockTypes.Unknown;

		IRemoteCallback		m_Callback			= null;
		object				m_DataSource		= null;
		
		#region Constructors
		/// <summary>
		/// Chains to the other constructor first, so the object is already added to its parent
		/// before the event block type is set.
		/// </summary>
		public RemotePWObject(IRemoteCallback callback, ObjectType type, EventDataBlockTypes eventDataType, string strName, RemotePWObject parent, object dataSource) : this(callback, type, strName, parent, dataSource)
		{
			m_EventDataBlockType = eventDataType;
		}
		public RemotePWObject(IRemoteCallback callback, ObjectType type, string strName, RemotePWObject parent, object dataSource) : base(type, strName, parent)
		{
			m_DataSource = dataSource;
			m_Callback = callback;

			// Now add PWObject to the parent - I see no other solution for now. strName must 
			// be named before setting a parent -> Maybe it would be better if nobody was
			// allowed to set the parent directly, only by adding a child to it.
			if (parent != null)
				parent.m_Children.Add(this);
		}

		#endregion

		/// <summary>
		/// The default selection covers the last day: 1 day, 0 hours back from now, as of the
		/// moment the object is created.
		/// </summary>
		DateTime m_SelectedDateStart = DateTime.Now - new TimeSpan(1, 0, 0, 0, 0);
		DateTime m_SelectedDateEnd   = DateTime.Now;

		string m_LongNamePrefix		= "(R)";
		/// <summary>
		/// With the default prefix a base name "Site A" becomes "(R) Site A"; an empty prefix still
		/// leaves a leading space.
		/// </summary>
		protected override string GetLongName()
		{
			return m_LongNamePrefix + " " + base.GetLongName();
		}

		#region Accessors
		public object DataSource
		{
			get { return m_DataSource;}
			set	{m_DataSource = value;	}
		}

 
		
		public string LongNamePrefix
		{
			get { return m_LongNamePrefix;}
			set	{m_LongNamePrefix = value;	}
		}

		public EventDataBlockTypes EventDataBlockType
		{
			get { return m_EventDataBlockType;}
		}

		#endregion


		/// <summary>
		/// Calls back the owner to get data about this data point
		/// </summary>
		public object Data(DataTypes dataType)
		{
			return m_Callback.GetData(this, dataType);
		}
		/// <summary>
		/// Calls back the owner to get data collection about this data point
		/// </summary>
		public ArrayList DataCollection(DataTypes dataType)
		{
			return m_Callback.GetDataCollection(this, dataType);
		}
		public bool ContainsData(DataTypes type)
		{
			return m_Callback.ContainsData(this, type);
		}

		#region Overriden Stuff
		public override DateTime SelectedDataStart
		{
			get { return m_SelectedDateStart;      }
			set	
			{
				// A start outside the available range is not rejected but snapped to DataStart, so
				// the selection always stays inside the data.
				if (value < this.DataStart || value > this.DataEnd)
					m_SelectedDateStart = this.DataStart;
				else
					m_SelectedDateStart = value;	
			}
		}
		public override DateTime SelectedDataEnd
		{
			get { return m_SelectedDateEnd;      }
			set	{
				// Likewise an end outside the range falls back to DataEnd rather than throwing.
				if (value < this.DataStart || value > this.DataEnd)
					m_SelectedDateEnd = this.DataEnd;
				else
					m_SelectedDateEnd = value;	
			}
		}
		#endregion
	}
}
