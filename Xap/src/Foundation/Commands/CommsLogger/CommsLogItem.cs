using Xap.Foundation.Communications;

using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Commands;

#pragma warning disable 1591

namespace Xap.Foundation.Commands.CommsLogger
{
}
