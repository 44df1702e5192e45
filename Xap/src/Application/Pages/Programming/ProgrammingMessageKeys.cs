
/*
 * Internal message keys raised when logging units, transmission mode or boost time change.
 */
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;

namespace Xap.Application.Pages.Programming
{
    internal enum ProgrammingMessageKeys
    {
        LoggingUnitsChanged,
        TransmissionModeChanged,
        BoostTimeChanged
    }
}
