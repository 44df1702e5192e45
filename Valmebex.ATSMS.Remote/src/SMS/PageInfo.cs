using System;

namespace Valmebex.ATSMS.Remote.SMS
{
	/// <summary>
	/// Asks the gateway for one page of a queue: pages count from 1, each pageSize messages long,
	/// in the order of Sort. Descending reverses that order; DateTimeDescending is newest first
	/// either way.
	/// </summary>
	[Serializable]
	public class PageInfo
	{
		public enum SortBy
		{
			DateTime,
			DateTimeDescending,
			PhoneNumber,
			Status,
			LoggerType,
			Message,
			Notes
		}

		private ATSMSMessage.MessageType m_Type;
		private int m_Page;
		private int m_PageSize;
		private SortBy m_Sort;
		private bool m_Descending;

		public PageInfo(ATSMSMessage.MessageType type, int page, int pageSize, SortBy sort, bool descending)
		{
			m_Type = type;
			m_Page = page;
			m_PageSize = pageSize;
			m_Sort = sort;
			m_Descending = descending;
		}

		public ATSMSMessage.MessageType Type { get { return m_Type; } }
		public int Page { get { return m_Page; } }
		public int PageSize { get { return m_PageSize; } }
		public SortBy Sort { get { return m_Sort; } }
		public bool Descending { get { return m_Descending; } }
	}
}
