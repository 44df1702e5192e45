using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;

namespace Xap.Application.Pages
{
    /// <summary>
    /// A page the shell shows; Nav.Service asks it before navigating to it and tells it when it is
    /// shown and left.
    /// </summary>
    public class Page : ViewModel, INavigable
    {
        /// <summary>
        /// True when the page may be navigated to.
        /// </summary>
        public virtual bool PreNavigate()
        {
            return true;
        }

        public virtual void OnNavigateTo()
        {
        }

        public virtual void OnNavigateAway()
        {
        }
    }
}
