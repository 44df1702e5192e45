/*
 * Stores a boolean that is written on the wire as a single letter.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldEcoFlag : Field<bool>
    {
        protected override bool OnParse(string strField)
        {
            // Matching is exact and case-sensitive; any other text returns false and leaves Value
            // unchanged.
            switch (strField)
            {
                case "N":
                    Value = false;
                    break;
                case "E":
                    Value = true;
                    break;
                default:
                    return false;
            }
            return true;
        }

        // return E for true and N for false
        protected override string OnToString()
        {
            if (Value == true)
                return "E";

            return "N";
        }
    }
}
