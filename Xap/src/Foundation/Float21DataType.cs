/*
 * Names whether Float21 data comes as hex characters or ASCII.
 */
using Xap.Foundation.Communications;

namespace Xap.Foundation
{
    public enum Float21DataType
    {
        HexCharacters = 0,
        ASCIICharacter = 1
    }
}
