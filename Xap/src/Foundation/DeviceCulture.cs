using System.Globalization;

namespace Xap.Foundation
{
    /// <summary>
    /// The culture of the logger's command text: '.' as the decimal separator and no grouping,
    /// whatever the PC's locale.
    /// </summary>
    public static class DeviceCulture
    {
        public static readonly CultureInfo Instance = CultureInfo.InvariantCulture;
    }
}
