
namespace Xap.Application
{
}
