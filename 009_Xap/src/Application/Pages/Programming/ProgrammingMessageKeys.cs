using Xap.Application.MVVM.ViewModels;
using Xap.Application.MVVM;

using Xap.Foundation.ViewModels;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Device;

namespace Xap.Application.Pages.Programming
{
    /// <summary>
    /// Keys for messages passed within the programming page, kept internal to this assembly.
    /// </summary>
    internal enum ProgrammingMessageKeys
    {
        LoggingUnitsChanged,
        TransmissionModeChanged,
        BoostTimeChanged
    }
}
