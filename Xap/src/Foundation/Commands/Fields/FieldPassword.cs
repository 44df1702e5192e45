namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// A password, sent and read as an ordinary string field.
    /// </summary>
    public class FieldPassword : FieldString
    {
    }
}
