/*
 * Application-wide settings kept as one static instance and persisted as Settings.xml in the
 * shared data folder. The constructor sets the defaults and builds the lists of allowed digital
 * types, analogue types and totaliser units. Those lists are marked XmlIgnore, so they are rebuilt
 * on every construction, including the one XmlSerializer performs when loading. Load replaces the
 * instance under the write lock and then forces each stored default back into the allowed lists.
 * When the file is missing, Load instead writes the embedded default file to disk and keeps the
 * in-memory defaults. Save writes the current instance back under a read lock.
 */
namespace Xap.Application
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Threading;

    using Valmebex.MVVM;
    using Valmebex.Data;
    using Valmebex.MVVM.Messaging;
    using Valmebex.Utilities;
    using Xap.Properties;
    using Xap.Foundation;

    [Serializable]
    public class Settings
    {
        private const string TAG = "Application settings";

        /// <summary>
        /// Shared by Current, Load and Save. Load holds it for writing because it replaces
        /// m_Current; Save holds it for reading.
        /// </summary>
        public static readonly ReaderWriterLockSlim SyncObject = new ReaderWriterLockSlim();
        private static Settings m_Current = new Settings();

        public static Settings Current
        {
            get
            {
                SyncObject.EnterUpgradeableReadLock();
                if (m_Current == null)
                {
                    SyncObject.EnterWriteLock();
                    m_Current = new Settings();
                    SyncObject.ExitWriteLock();
                }
                SyncObject.ExitUpgradeableReadLock();
                return m_Current;
            }
        }

        /// <summary>
        /// SMS is serialized as a nested element holding its Host and Port.
        /// </summary>
        [XmlElement]
        public SMSDetails SMS { get; set; }

        public int FTPPollTime { get; set; }

        public bool UseFTP { get; set; }

        public bool UseSMS { get; set; }

        public string DefaultHostNumber { get; set; }

        public string AlarmNumber { get; set; }

        public string Start { get; set; }

        public bool DefaultTransferByFTP { get; set; }

        // FTP Settings
        public FTPConnection DefaultFTPConnection { get; set; }

        // Program wizard
        public DataTypeEnum DefaultAnalogueDataType { get; set; }

        public DataTypeEnum DefaultDigitalDataType { get; set; }

        public UnitsEnum DefaultAnalogueUnit { get; set; }

        public UnitsEnum DefaultDigitalUnit { get; set; }

        public TimeInterval DefaultTransmissionInterval { get; set; }

        /// <summary>
        /// Holds a TotaliserUnit's Index value, not a position in the TotaliserUnits array;
        /// EnsureValidValues matches on p.Index.
        /// </summary>
        public int DefaultTotaliserUnitIndex { get; set; }

        /// <summary>
        /// The three arrays are derived data rebuilt by the constructor, so they are never read
        /// from or written to the XML file.
        /// </summary>
        [XmlIgnore]
        public DataTypeEnum[] DigitalDataTypes { get; set; }

        [XmlIgnore]
        public DataTypeEnum[] AnalogueDataTypes { get; set; }

        [XmlIgnore]
        public TotaliserUnit[] TotaliserUnits { get; set; }

        // Programming
        [XmlArray, XmlArrayItem("Connection")]
        public List<FTPConnection> FTPConnections { get; set; }


        /// <summary>
        /// XmlSerializer calls this constructor before applying the file's elements, so every value
        /// set here remains in force for any element missing from the file.
        /// </summary>
        public Settings()
        {
            FTPConnections = new List<FTPConnection>();
            SMS = new SMSDetails
            {
                Host = "Localhost",
                Port = 8082
            };

            // Only NoSensor is allowed, so EnsureValidValues resolves every stored digital data
            // type to NoSensor.
            DigitalDataTypes = new DataTypeEnum[] { DataTypeEnum.NoSensor };

            var units = TotaliserUnit.GetUnits();
            // Keeps the units that list at least one allowed digital type. Contains depends on
            // DataType's equality, since a new DataType is built for each comparison.
            TotaliserUnits = units.Where(p => DigitalDataTypes.Any(t => p.DataTypes.Contains(new DataType(t)))).ToArray();

            DataTypeEnum[] exclusions = { DataTypeEnum.DigOutput, DataTypeEnum.AnaOutput, default(DataTypeEnum) };
            // Enum.GetValues returns one entry per named member, so Distinct collapses members
            // that share a value. The two output types and the zero value are excluded, as is any
            // type for which Unit.UnitsFromDataType yields nothing.
            AnalogueDataTypes = Enum.GetValues(typeof(DataTypeEnum)).Cast<DataTypeEnum>().Distinct().Where(dt => !exclusions.Contains(dt) && Unit.UnitsFromDataType(dt).Any()).ToArray();

            DefaultAnalogueDataType = DataTypeEnum.AccumulatedSeconds;

            DefaultAnalogueUnit = UnitsEnum.BottleDepth;

            DefaultDigitalDataType = DataTypeEnum.NoSensor;
            DefaultDigitalUnit = UnitsEnum.Event;
            DefaultTransferByFTP = false;
            DefaultTransmissionInterval = TimeInterval.FIFTEEN_MIN;
            DefaultFTPConnection = new FTPConnection
            {
                Address = "ftpserver.example"
            };
        }

        #region Member Functions

        /// <summary>
        /// Save XapApplication settings.
        /// </summary>
        public static void Save()
        {
            SyncObject.EnterReadLock();
            Log.Message(TAG, "Saving settings.");
            var d = DataLocation.GetSharedDataLocation();
            try
            {
                if (!d.Exists)
                {
                    d.Create();
                }
                // Always the fixed name Settings.xml; FileMode.Create overwrites the previous
                // file.
                var f = new FileInfo(Path.Combine(d.FullName, "Settings.xml"));
                using (var s = f.Open(FileMode.Create, FileAccess.Write))
                {
                    var xs = new XmlSerializer(typeof(Settings));
                    xs.Serialize(s, m_Current);
                }
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Saving failed.");
                Log.Error(TAG, ex);
            }
            finally
            {
                SyncObject.ExitReadLock();
            }
            // Posted after the lock is released, including when saving failed and only the error
            // was logged.
            Mediator.PostMessage(MessageKeys.ShowToast, new Toast { DisplayName = Resources.sSettingsUpdated });
        }

        /// <summary>
        /// Load Settings file
        /// </summary>
        public static void Load()
        {
            SyncObject.EnterWriteLock();

            // The lock is taken before the path is built, and the finally below is the only place
            // that releases it.
            var f = new FileInfo(Path.Combine(DataLocation.GetSharedDataLocation().FullName, "Settings.xml"));

            try
            {
                Log.Message(TAG, "Loading settings.");
                if (f.Exists)
                {
                    using (var s = f.Open(FileMode.Open, FileAccess.Read))
                    {
                        var xr = new XmlTextReader(s);
                        xr.XmlResolver = null;
                        var xs = new XmlSerializer(typeof(Settings));
                        if (xs.CanDeserialize(xr))
                        {
                            var o = xs.Deserialize(xr) as Settings;
                            if (o != null)
                            {
                                // m_Current is replaced before EnsureValidValues runs. If that
                                // method throws, the catch below logs the error and the new
                                // instance stays current, partly normalized.
                                m_Current = o;
                                m_Current.EnsureValidValues();
                            }
                        }
                        else
                        {
                            Log.Error(TAG, "Loading failed. Invalid format.");
                        }
                    }
                }
                else
                {
                    // case where no settings xml file exists yet
                    String settingsFile =  Path.Combine(DataLocation.GetSharedDataLocation().FullName, "Settings.xml");
                    // The embedded default bytes go straight to disk. m_Current is not rebuilt
                    // from them, so this run keeps the constructor defaults and the written file
                    // is read on the next Load.
                    byte[] settings = Resources.Settings;

                    if (!DataLocation.ByteArrayToFile(settingsFile, settings))
                    {
                        Log.Message(TAG, "Error occured saving settings.xml file");
                    }
                }
                    
            }
            catch (Exception ex)
            {
                Log.Error(TAG, "Loading failed.");
                Log.Error(TAG, ex);
            }
            finally
            {
                SyncObject.ExitWriteLock();
            }
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// Settings must come from specific allowed collections
        /// this checksures they all are from allowed collections
        /// </summary>
        private void EnsureValidValues()
        {
            // Each property below is kept when it appears in its allowed list; otherwise it falls
            // back to that list's first entry. Order matters: the digital unit and the totaliser
            // fallback both depend on the digital type fixed here. For example, a stored digital
            // type other than NoSensor becomes NoSensor.
            DefaultDigitalDataType = DigitalDataTypes.Where(p => p == DefaultDigitalDataType).DefaultIfEmpty(DigitalDataTypes.First()).First();

            var unitsD = Unit.UnitsFromDataType(DefaultDigitalDataType);
            // UnitsFromDataType must return at least one unit for the chosen type, or First()
            // throws InvalidOperationException.
            DefaultDigitalUnit = (UnitsEnum)unitsD.Where(p => (UnitsEnum)p == DefaultDigitalUnit).DefaultIfEmpty(unitsD.First()).First();

            // C# evaluates the DefaultIfEmpty argument before the call. The fallback search
            // therefore runs even when the stored index matches, and it throws unless some
            // totaliser unit lists DefaultDigitalDataType.
            DefaultTotaliserUnitIndex = TotaliserUnits
                .Where(p => p.Index == DefaultTotaliserUnitIndex)
                .DefaultIfEmpty(
                    TotaliserUnits.Where(
                        t => t.DataTypes.Any(
                        dt => (DataTypeEnum)dt == DefaultDigitalDataType))
                        .First())
                .First().Index;

            // Settled after the digital values, and before its unit, because the analogue unit
            // list is looked up from this type.
            DefaultAnalogueDataType = AnalogueDataTypes.Where(p => p == DefaultAnalogueDataType).DefaultIfEmpty(AnalogueDataTypes.First()).First();

            var unitsA = Unit.UnitsFromDataType(DefaultAnalogueDataType);
            DefaultAnalogueUnit = (UnitsEnum)unitsA.Where(p => (UnitsEnum)p == DefaultAnalogueUnit).DefaultIfEmpty(unitsA.First()).First();
        }

        #endregion


        #region Nested Types

        /// <summary>
        /// FTP Connection details.
        /// </summary>
        /// <remarks>
        /// Currently used to add servers of which the user can choose from during the use of the Programming wizard.
        /// </remarks>
        public class FTPConnection : ICloneable
        {
            public string Address { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }

            #region ICloneable Members

            /// <summary>
            /// Strings are immutable, so copying the three references gives a clone that does not
            /// change when the original's properties are reassigned.
            /// </summary>
            public object Clone()
            {
                return new FTPConnection
                {
                    Address = this.Address,
                    Username = this.Username,
                    Password = this.Password
                };
            }

            #endregion
        }

        /// <summary>
        /// SMS IP server details.
        /// </summary>
        /// <remarks>
        /// This tells Xap Application where the SMS server is located.
        /// </remarks>
        public class SMSDetails : ICloneable
        {
            /// <summary>
            /// IP Address or FQDN of SMS gateway.
            /// </summary>
            public string Host { get; set; }

            /// <summary>
            /// Port of SMS gateway.
            /// </summary>
            public int Port { get; set; }

            #region ICloneable Members

            public object Clone()
            {
                // Copies Host and Port into a new instance, so later edits to either object do not
                // affect the other.
                return new SMSDetails
                {
                    Host = this.Host,
                    Port = this.Port
                };
            }

            #endregion
        }

        #endregion
    }
}
