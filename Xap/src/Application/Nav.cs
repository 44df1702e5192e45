using System.Collections.Generic;
using Valmebex.MVVM.Messaging;
using Xap.Application.Pages;

namespace Xap.Application
{
    /// <summary>
    /// Page navigation. A navigation posts MessageKeys.Navigate with the destination (the shell shows
    /// it) and calls the pages' INavigable hooks. Pages navigated to with addToHistory are kept, so
    /// NavigateBack returns to the last kept page before the current one.
    /// </summary>
    public class Nav
    {
        private readonly object m_Lock = new object();
        private readonly List<Page> m_History = new List<Page>();
        private Page m_CurrentItem;

        public static Nav Service { get; } = new Nav();

        /// <summary>
        /// The page shown.
        /// </summary>
        public Page CurrentItem
        {
            get { lock (m_Lock) return m_CurrentItem; }
        }

        /// <summary>
        /// True when there is a page to go back to.
        /// </summary>
        public bool HasHistory
        {
            get { lock (m_Lock) return BackTarget() >= 0; }
        }

        /// <summary>
        /// Shows the page unless its PreNavigate refuses.
        /// </summary>
        public void NavigateTo(Page page, bool addToHistory = false)
        {
            lock (m_Lock)
            {
                if (page == null || !page.PreNavigate())
                    return;
                if (addToHistory)
                    m_History.Add(page);
                Show(page);
            }
        }

        /// <summary>
        /// Returns to the previous kept page; the page left is dropped from the history.
        /// </summary>
        public void NavigateBack()
        {
            lock (m_Lock)
            {
                int target = BackTarget();
                if (target < 0 || !m_History[target].PreNavigate())
                    return;
                m_History.RemoveRange(target + 1, m_History.Count - target - 1);
                Show(m_History[target]);
            }
        }

        /// <summary>
        /// Forgets every page kept so far.
        /// </summary>
        public void ClearHistory()
        {
            lock (m_Lock)
                m_History.Clear();
        }

        private int BackTarget()
        {
            int last = m_History.Count - 1;
            return last >= 0 && ReferenceEquals(m_History[last], m_CurrentItem) ? last - 1 : last;
        }

        private void Show(Page page)
        {
            Page previous = m_CurrentItem;
            if (previous != null)
                previous.OnNavigateAway();
            m_CurrentItem = page;
            Mediator.PostMessage(MessageKeys.Navigate, new NavigationArgs<Page>(page));
            page.OnNavigateTo();
        }
    }
}
