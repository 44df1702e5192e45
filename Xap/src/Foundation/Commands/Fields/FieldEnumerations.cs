/*
 * Lock states and priorities for command fields, plus the signature of a field validation
 * callback.
 */
using System.ComponentModel;

namespace Xap.Foundation.Commands.Fields
{
    public enum FieldLockStatus
    {
        /// <summary>
        /// Values are the separate bits 1, 2 and 4, but no Flags attribute is declared.
        /// </summary>
        Unlocked = 1,
        ParseOnly = 2,
        Frozen = 4
    }

    [DefaultValue(FieldPriority.Normal)]
    public enum FieldPriority
    {
        Normal = 0,
        AlwaysNeverQuery = 1,
        Always = 2,
        OnlyWhenChanged = 3,
        ReadOnly = 4
    }

    public delegate bool FieldValidationCallback(object sender, FieldValidationArgs args);
}
