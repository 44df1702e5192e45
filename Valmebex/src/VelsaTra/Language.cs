namespace VelsaTra
{
    /// <summary>
    /// Texts shown by the entry fields' range checks.
    /// </summary>
    internal static class Language
    {
        internal const string srMustBeLessThan = "must be less than";
        internal const string srMustBeGreaterThan = "must be greater than";
    }
}
