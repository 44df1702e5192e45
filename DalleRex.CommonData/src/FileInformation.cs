/*
 * Keeps a file name fixed at construction and returns it through a read-only property.
 */
namespace DalleRex.CommonData
{
    /// <summary>
    /// The file behind a PDAPWObject.
    /// </summary>
    public class FileInformation
    {
        private readonly string m_strFileName;

        /// <summary>
        /// No check is made, so a null or empty name is stored as given.
        /// </summary>
        public FileInformation(string fileName)
        {
            m_strFileName = fileName;
        }

        public string FileName
        {
            get { return m_strFileName; }
        }
    }
}
