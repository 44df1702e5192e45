/*
 * Declares an internal class with no members or behaviour.
 */
namespace Valmebex.Data
{
    internal class ValmebexProjectType
    {
    }
}
