/*
 * Distinguishes no error, a serialization failure and a missing file.
 */
namespace Valmebex.Utilities.Serialization
{
    public enum SettingErrorType
    {
        NoError,
        SerializationError,
        FileNotFound
    }
}
