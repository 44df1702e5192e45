/*
 * Holds a WiringOptions value whose underlying number is a single character code.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldWiringOptions : Field<WiringOptions>
    {
        protected override bool OnParse(string strField)
        {
            if (!string.IsNullOrEmpty(strField))
            {
                // Only the first character is used and the rest of the text is ignored; null or
                // empty text returns false.
                char chrLowMedHighImpCustom = strField[0];
                this.Value = (WiringOptions)chrLowMedHighImpCustom;
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override string OnToString()
        {
            return ((char)this.Value).ToString();
        }
    }
}
