using Xap.Foundation;
using Valmebex.MVVM;

namespace Xap.Application.Pages
{
    /// <summary>
    /// Abstract base class for all config pages.
    /// New config pages can simply inherit this class (or inherit
    /// from other classes that inherit this class).
    /// </summary>
    abstract class BaseConfigPage : Page
    {
        // -----------------------------------------------
        //                      Methods
        // -----------------------------------------------
        /// <summary>
        /// Save current settings
        /// </summary>
        public abstract void Apply();
        /// <summary>
        /// Abstract, so every concrete config page must supply Populate alongside Apply. The base
        /// class provides neither.
        /// </summary>
        public abstract void Populate();
    }
}
