namespace Valmebex.MVVM.Messaging
{
    /// <summary>
    /// A class that implements this interface will be 
    /// notified before, and after, navigation.
    /// </summary>
    public interface INavigable
    {
        /// <summary>
        /// Called before navigating; the returned flag indicates whether navigation may proceed.
        /// </summary>
        bool PreNavigate();

        void OnNavigateTo();
        void OnNavigateAway();
    }
}
