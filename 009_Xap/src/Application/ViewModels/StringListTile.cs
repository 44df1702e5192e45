using Xap.Application.MVVM.Commands;

namespace Xap.Application.ViewModels
{
}
