
namespace Xap.Application.ViewModels
{
}
