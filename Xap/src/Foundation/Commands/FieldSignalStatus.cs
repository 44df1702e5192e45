/*
 * Holds a SignalStatus as a single character. The enum's underlying value is written as one char
 * and read back from the first char of the field text.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands {
    public class FieldSignalStatus : Field<SignalStatus> {
        #region Constructor
        public FieldSignalStatus() {
            Value = SignalStatus.Finished;
            AcceptChanges();
        }
        #endregion

        #region Public Methods
        protected override string OnToString() {
            return ((char)Value).ToString();
        }

        protected override bool OnParse(string strField) {
            bool bSuccessful = true;
            try {
                // An empty or null string makes strField[0] throw; the catch reports that as a
                // failed parse and leaves Value unchanged.
                Value = (SignalStatus)strField[0];
            } catch {
                bSuccessful = false;
            }
            return bSuccessful;
        }
        #endregion
    }
}
