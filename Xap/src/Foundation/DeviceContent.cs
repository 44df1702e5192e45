/*
 * Represents one entry of a connected logger's flash storage on the client. Parse fills the name,
 * date, time, size and attribute from one space-separated listing line. GetChildren asks the
 * owning device to list the directory this entry names and keeps the results as Children. Each
 * listed child gets the same device as its ParentLogger, so calling GetChildren() without
 * arguments on a child lists one level further down. Changes to Children and ParentLogger raise
 * PropertyChanged so a bound view can refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Xap.Foundation.Commands.Fields;
using Valmebex.Utilities;

namespace Xap.Foundation
{
    /// <summary>
    /// This class manages one item in the data logger
    /// flash memory. On the device it takes up
    /// roughly a byte but on the client, especially
    /// if this becomes a viewmodel, this has to sync
    /// with what comes back down the line.
    /// </summary>
    public class DeviceContent
    {
        /// <summary>
        /// Tag passed to Log.Error when a directory listing fails in GetChildren.
        /// </summary>
        const string TAG = "DeviceContent";
        private string m_strName = string.Empty;
        private string m_strPath = string.Empty;

        private FieldDateTime m_time = new FieldDateTime(FieldDateTime.DisplayType.LongTime);
        private FieldDateTime m_date = new FieldDateTime(FieldDateTime.DisplayType.DateSlashed);
        private FieldUInt32 m_size = new FieldUInt32(0);
        /// <summary>
        /// Stays at Unknown (0) until Parse reads a valid fourth token.
        /// </summary>
        private FileAttribute m_attribute;

        /// <summary>
        /// Starts as an empty array rather than null, so callers can enumerate Children before any
        /// listing. Failed listings also reset it to empty.
        /// </summary>
        private DeviceContent[] m_Children = new DeviceContent[0];
        private XapDevice m_ParentLogger;


        public DeviceContent()
        { }

        public DeviceContent(string path)
            : this()
        {
            Path = path;
        }

        public DeviceContent(XapDevice logger, string path)
            : this(path)
        {
            ParentLogger = logger;
        }

        /// <summary>
        /// Returns true only when the device is connected and the listing completes. A null or
        /// disconnected device returns false and leaves Children unchanged. A timeout or command
        /// failure clears Children, logs the error and returns false. Any other exception
        /// propagates to the caller.
        /// </summary>
        public bool GetChildren(XapDevice logger)
        {
            bool bResult = false;
            if (logger != null
                && logger.Connected)
            {
                try
                {
                    // Leading and trailing backslashes are stripped from Path before Name is
                    // appended. For example, Path "\Data\" with Name "Logs" gives "Data\Logs".
                    string strFilter = Path.Trim('\\') + @"\" + Name;

                    // Bury the dots. They're a nightmare on WinCE. *********
                    List<DeviceContent> filteredList = logger.ListDirectory(strFilter).FindAll(
                        delegate(DeviceContent item)
                        {
                            if (item.Name != "."
                                && item.Name != "..")
                            {
                                // The parent is assigned inside the predicate, so only kept
                                // entries receive it. Each assignment raises that child's
                                // PropertyChanged.
                                item.ParentLogger = logger;
                                return true;
                            }
                            else
                                return false;
                        }
                    );

                    // Bug fix. I can't work with `IList<T>`. ***************
                    Children = filteredList.ToArray();
                }
                catch (TimeoutException te)
                {
                    Children = new DeviceContent[0];
                    Log.Error(TAG, "Error listing device content");
                    Log.Error(TAG, te);
                    return false;
                }
                catch (Xap.Foundation.Commands.XapCommandException xce)
                {
                    Children = new DeviceContent[0];
                    Log.Error(TAG, "Error listing device content");
                    Log.Error(TAG, xce);
                    return false;
                }

                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Uses the device given at construction or by the listing that produced this entry. An
        /// entry built without a logger returns false here.
        /// </summary>
        public bool GetChildren()
        {
            return GetChildren(ParentLogger);
        }

        public string CompletePath
        {
            get
            {
                string strRight, strLeft;

                // Only trailing backslashes are removed, so a leading one survives. For example,
                // Path "\Data\" with Name "Logs" gives "\Data\Logs", unlike the filter built in
                // GetChildren.
                strLeft = m_strPath.TrimEnd(new char[] { '\\' });

                strRight = m_strName.Trim(new char[] { '\\' });

                return strLeft + "\\" + strRight;
            }
        }

        public string Path
        {
            get
            {
                return m_strPath;
            }
            set
            {
                m_strPath = value;
            }
        }

        /// <summary>
        /// Set only by Parse, so it stays empty for entries built from a path alone.
        /// </summary>
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        public FieldDateTime Date
        {
            get
            {
                return m_date;
            }
        }

        public FieldDateTime Time
        {
            get
            {
                return m_time;
            }
        }

        public FieldUInt32 Size
        {
            get
            {
                return m_size;
            }
            set
            {
                m_size = value;
            }
        }

        public XapDevice ParentLogger
        {
            get
            {
                return m_ParentLogger;
            }
            private set
            {
                m_ParentLogger = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ParentLogger"));
                }
            }
        }

        public DeviceContent[] Children
        {
            get
            {
                return m_Children;
            }
            private set
            {
                m_Children = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Children"));
                }
            }
        }

        public FileAttribute Attribute
        {
            get
            {
                return m_attribute;
            }
        }

        /// <summary>
        /// When using FileInfo::Attribute flags from C#, note that
        /// the flags aren't identical to those used when calling
        /// the Windows FindFile API.
        /// </summary>
        public enum FileAttribute
        {
            Unknown = 0, // Not in Microsoft's implementation
            Read_Only = 1,
            Hidden = 2,
            System = 4,
            Volume_Label = 8, // Not in Microsoft's implementation
            Directory = 10,
            Archive = 20,
        }

        /// <summary>
        /// Expects four space-separated tokens: the name, then date and time joined by one comma,
        /// then the size, then an integer attribute. For example, "LOG1.TXT d,t 1024 1" yields size
        /// 1024 and Read_Only, provided the field types accept d and t. Any failing piece makes the
        /// result false, but pieces that parsed earlier stay stored.
        /// </summary>
        public bool Parse(string strContentListing)
        {
            bool bResult = true;

            string[] temp
                        = strContentListing.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A name containing a space produces more than four tokens, so the whole line is
            // rejected.
            if (temp.Length == 4)
            {
                // The name is stored before the other checks, so it remains even when the method
                // returns false.
                m_strName = temp[0];

                string[] strTempDateTime = temp[1].Split(new char[] { ',' });
                if (strTempDateTime.Length == 2)
                {
                    // The time is parsed only after the date succeeds. A bad date leaves m_time as
                    // it was.
                    if (m_date.Parse(strTempDateTime[0]))
                    {
                        if (!m_time.Parse(strTempDateTime[1]))
                        {
                            bResult = false;
                        }
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else
                {
                    bResult = false;
                }

                // The attribute is read only when the size parses. Otherwise the previous
                // attribute is kept.
                if (m_size.Parse(temp[2]))
                {
                    int iAttribute = 0;
                    if (int.TryParse(temp[3], out iAttribute))
                    {
                        // Any integer is cast directly, so a value matching no named member is
                        // still stored.
                        m_attribute = (FileAttribute)iAttribute;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else
                {
                    bResult = false;
                }

            }
            else
            {
                bResult = false;
            }

            return bResult;
        }

        public override string ToString()
        {
            // Produces text such as "LOG1.TXT, d t, 1024 bytes , Read_Only", using each field's
            // own ToString for the date, time and size.
            return string.Format("{0}, {1} {2}, {3} bytes , {4}",
                m_strName,
                m_date,
                m_time,
                m_size,
                m_attribute);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
