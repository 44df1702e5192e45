namespace XapDatabase.Properties
{
    using System.IO;

    /// <summary>
    /// Files embedded in the assembly.
    /// </summary>
    internal static class Files
    {
        /// <summary>
        /// The blank local database (built from BlankXapDB.sql beside it), written out as XapDB on
        /// first use.
        /// </summary>
        internal static byte[] BlankXapDB
        {
            get
            {
                using (Stream stream = typeof(Files).Assembly.GetManifestResourceStream("XapDatabase.Properties.BlankXapDB"))
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
        }
    }
}
