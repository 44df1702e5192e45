namespace Valmebex.CommonStuff
{
    /// <summary>
    /// The progress bar a ProgressMenuItemContainer shows in a menu or tool strip.
    /// </summary>
    public class ProgressMenuItem : ValmebexProgressBar
    {
    }
}
