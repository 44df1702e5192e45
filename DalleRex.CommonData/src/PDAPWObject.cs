/*
 * Tree node that pairs a FileInformation with a parent, a list of children, a name and an object
 * type. Name and type are fixed at construction, while the parent, children and file can be
 * replaced later.
 */
using System.Collections;

namespace DalleRex.CommonData
{
    public class PDAPWObject
    {
        ArrayList m_objChildObject = new ArrayList();
        private PDAPWObject m_objParentObject;
        private FileInformation m_objFileInformation;

        public PDAPWObject Parent
        {
            get { return m_objParentObject; }
            set { m_objParentObject = value; }
        }

        /// <summary>
        /// Starts as an empty list. Setting Parent on another object does not add that object here,
        /// so callers must keep both links in step.
        /// </summary>
        public ArrayList Children
        {
            get { return m_objChildObject; }
            set { m_objChildObject = value; }
        }

        public FileInformation FileInfo
        {
            get { return m_objFileInformation; }
            set { m_objFileInformation = value; }
        }

        private readonly ObjectType m_objDataObjectType = ObjectType.Site;
        private string m_strName = "";

        public string Name
        {
            get { return m_strName; }
        }

        public ObjectType DataObjectType
        {
            get { return m_objDataObjectType; }
        }

        /// <summary>
        /// Takes the name from FileInformation.FileName, so the file information must not be null.
        /// </summary>
        public PDAPWObject(PDAPWObject a_objParentObject, FileInformation a_objFileInformation, ObjectType a_objDataObjectType)
            : this(a_objParentObject, a_objFileInformation, a_objDataObjectType, a_objFileInformation.FileName)
        {
        }

        public PDAPWObject(PDAPWObject a_objParentObject, FileInformation a_objFileInformation, ObjectType a_objDataObjectType, string a_strName)
        {
            this.m_objParentObject = a_objParentObject;
            this.m_objFileInformation = a_objFileInformation;
            this.m_objDataObjectType = a_objDataObjectType;
            this.m_strName = a_strName;
        }
    }
}
