using Valmebex.MVVM;

namespace Xap.Application
{
    /// <summary>
    /// Navigation link shown in a category, optionally closable by the user.
    /// </summary>
    public class Hotlink : CommandViewModel
    {
        private bool m_ClosableByUser;
        private object m_Content;
        private string m_Category;

        /// <summary>
        /// Whether the user may close this hotlink.
        /// </summary>
        public bool ClosableByUser
        {
            get { return m_ClosableByUser; }
            set
            {
                m_ClosableByUser = value;
                OnPropertyChanged(() => ClosableByUser);
            }
        }

        /// <summary>
        /// The content shown for the hotlink, the display name when none is set.
        /// </summary>
        public object Content
        {
            // Falls back to DisplayName while no content is set, so assigning null restores the
            // name.
            get { return m_Content ?? DisplayName; }
            set
            {
                m_Content = value;
                OnPropertyChanged(() => Content);
            }
        }

        /// <summary>
        /// The category the hotlink is listed under.
        /// </summary>
        public string Category
        {
            get { return m_Category; }
            set
            {
                m_Category = value;
                OnPropertyChanged(() => Category);
            }
        }
    }
}
