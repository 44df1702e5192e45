using System;
using System.Collections;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Common part of the site-tree objects (local PWObject, RemotePWObject): name, kind, the
	/// children that hang under it, the span of the data held and the span selected from it.
	/// </summary>
	[Serializable()]
	public abstract class BasePWObject
	{
		private readonly ObjectType m_DataObjectType;
		private readonly string m_Name;
		protected ArrayList m_Children = new ArrayList();

		// Until the data is known the span is open, so any selection is accepted.
		private DateTime m_DataStart = DateTime.MinValue;
		private DateTime m_DataEnd = DateTime.MaxValue;

		protected BasePWObject(ObjectType type, string strName, BasePWObject parent)
		{
			m_DataObjectType = type;
			m_Name = strName;
		}

		public string Name
		{
			get { return m_Name; }
		}

		public ObjectType DataObjectType
		{
			get { return m_DataObjectType; }
		}

		protected virtual string GetLongName()
		{
			return m_Name;
		}

		public virtual DateTime DataStart
		{
			get { return m_DataStart; }
			set { m_DataStart = value; }
		}

		public virtual DateTime DataEnd
		{
			get { return m_DataEnd; }
			set { m_DataEnd = value; }
		}

		public abstract DateTime SelectedDataStart { get; set; }

		public abstract DateTime SelectedDataEnd { get; set; }
	}
}
