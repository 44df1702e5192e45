/*
 * Names the commands a dialog can issue, including an Unknown member.
 */
using Xap.Foundation.Enumerations;

namespace Xap.Application.ViewModels
{
    public enum DialogCommandType
    {
        Accept,
        Cancel,
        Next,
        Previous,
        Unknown
    }
}
