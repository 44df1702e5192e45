/*
 * Lets an implementer expose its version information through one property.
 */
namespace Xap.Foundation
{
    public interface IVersionLimited
    {
        VersionInformation VersionInformation { get; }
    }
}
