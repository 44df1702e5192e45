/*
 * Keys naming application messages for navigation, logger and probe connection, app lifecycle, new
 * data and alarms, settings, logs, toasts and dialogs.
 */
using Xap.Foundation.Communications;

namespace Xap.Application
{
    /// <summary>
    /// MessageKeys used by the application.
    /// </summary>
    public enum MessageKeys
    {
        /// <summary>
        /// Members have no explicit values, so each value is its position, starting at zero.
        /// </summary>
        Navigate,
        LoggerConnected,
        LoggerDisconnected,
        AppStarted,
        AppStopping,
        NewData,
        NewAlarm,
        SettingsChanged,
        NewDataView,
        DisplayLog,
        ShowToast,
        DeviceConfigRead,
        ShowCommandOverview,
        ShowDialog,
        PrimeProbeConnected,
        PrimeProbeDisconnected
    }
}
