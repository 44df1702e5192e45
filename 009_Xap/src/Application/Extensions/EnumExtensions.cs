namespace Xap.Application.Extensions
{
}
