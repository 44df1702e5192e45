using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Foundation.Communications;

namespace Xap.Application.ViewModels
{
}
