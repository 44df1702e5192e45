namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// Flag on the wire: "1" means true and "0" means false. A null flag is written as empty text,
    /// so its position is kept and the device keeps its own value.
    /// </summary>
    public class FieldFlag : Field<bool?>
    {
        public FieldFlag(bool? value)
        {
            Value = value;
            AcceptChanges();
        }

        public FieldFlag() : this(false) { }

        protected override string OnToString()
        {
            if (Value == null)
                return string.Empty;

            return Value == true ? "1" : "0";
        }

        protected override bool OnParse(string strField)
        {
            switch (strField)
            {
                case "1":
                    Value = true;
                    break;
                case "0":
                    Value = false;
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
