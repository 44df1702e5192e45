
/*
 * String field that writes a null or empty value as $0 and adds escape sequences to any other
 * value. Parsing removes the escapes and trims NUL characters.
 */
namespace Xap.Foundation.Commands.Fields
{
    public class FieldString : Field<string>
    {
        public FieldString(string value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldString(string value, FieldValidationCallback validationCallback) :
            base(validationCallback)
        {
            Value = value;
            AcceptChanges();
        }

        /// <summary>
        /// Starts with a null value, which writes as $0.
        /// </summary>
        public FieldString() : this(null) { }

        protected override bool OnHasChanges()
        {
            // Uses string equality, so null and empty count as different values here even though
            // both write as $0.
            return Value != OriginalValue;
        }

        protected override string OnToString()
        {
            string strResult = "";
            if (string.IsNullOrEmpty(Value))
            {
                strResult = "$0";
            }
            else
            {
                strResult = EscapeSequence.AddEscapedCharacters(Value);
            }
            return strResult;
        }

        protected override bool OnParse(string strField)
        {
            string strConversion = EscapeSequence.RemoveEscapedCharacters(strField);
            // Trim('\0') drops NUL padding at both ends. This parse never reports failure.
            Value = strConversion.Trim('\0');
            return true;
        }
    }
}
