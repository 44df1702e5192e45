using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Valmebex.Communications.FTP;
using Valmebex.Communications.FTP.Storage;

using Xap.Foundation.Commands;

using Xap.Foundation;

using Valmebex.Utilities;
using Valmebex.Data;
using Valmebex.MVVM.Messaging;
using System.Net;

namespace Xap.Application
{
    /// <summary>
    /// Class for FTP setup
    /// </summary>
    public class FTP
    {
        /// <summary>
        /// Tag used on every log entry written by this class.
        /// </summary>
        private const string TAG = "FTP";
        
        /// <summary>
        /// FTP Data data type
        /// </summary>
        public enum FtpDataType
        {
            /// <summary>
            /// Logged data
            /// </summary>
            LoggedData,
            /// <summary>
            /// Alarm data
            /// </summary>
            AlarmData,
            /// <summary>
            /// Alarm clear
            /// </summary>
            AlarmClearData,
            /// <summary>
            /// Command data
            /// </summary>
            CommandData,
            /// <summary>
            /// Unknown data
            /// </summary>
            Unknown
        }

        /// <summary>
        /// The FTP Client
        /// </summary>
        private static FtpManager client;

        /// <summary>
        /// Initializes static members of the <see cref="FTP"/> class.
        /// </summary>
        static FTP()
        {
            // Registered once per process, so any settings change restarts polling with the new
            // connection list.
            Mediator.Register(MessageKeys.SettingsChanged, Restart);
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public static void Start()
        {
            if (!Settings.Current.UseFTP)
            {
                return;
            }
            
            //if listenning on main thread, the main thread would be unresponsive
            ThreadPool.QueueUserWorkItem(p =>
            {
                try
                {
                    // Connections whose address is not an absolute URI are skipped with a warning
                    // rather than stopping the others.
                    var settings = Settings.Current.FTPConnections.Where(s =>
                    {
                        Uri addressUri = null;
                        if (!Uri.TryCreate(s.Address, UriKind.Absolute, out addressUri))
                        {
                            Log.Warning(TAG, string.Format("FTP URI {0} is not in correct format", s.Address));
                            return false;
                        }
                        return true;
                    })
                                             .Select(s => new ConnectionSettings(new Uri(s.Address, UriKind.Absolute),
                                                                                 null,
                                                                                 new NetworkCredential(s.Username, s.Password)));

                    // FTPPollTime is read as minutes, e.g. 5 gives a five-minute poll interval.
                    client = new FtpManager(new TimeSpan(0, Settings.Current.FTPPollTime, 0), settings.ToList());
                    client.ErrorOccurred += client_ErrorOccurred;
                    client.NewFileReceived += client_NewFileReceived;
                    client.StartAll();
                }
                catch (Exception e)
                {
                    Log.Error(TAG, "Failed to start FTP.");
                    Log.Error(TAG, e);
                }
            });
        }

        /// <summary>
        /// Handles the NewFileReceived event of the client control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="details">The <see cref="Valmebex.Communications.FTP.ZallaTixStorage" /> instance containing the event data.</param>
        private static void client_NewFileReceived(object sender, ZallaTixStorage details)
        {
            //ignore directories
            if (!details.IsDirectory)
            {
                ProcessFTPFile(details);
            }
        }

        /// <summary>
        /// Only the write lock is ever taken, so files from every connection are processed one at a
        /// time.
        /// </summary>
        static System.Threading.ReaderWriterLockSlim padlock = new ReaderWriterLockSlim();
        private static void ProcessFTPFile(ZallaTixStorage details)
        {
            // The lock is released in the finally block even if getting or disposing the adapter
            // throws; errors inside the inner try are caught and logged.
            padlock.EnterWriteLock();
            try
            {
            using (IDBAdapter context = Xap.Foundation.Database.GetNewAdapter())
            {
                try
                {
                    // File type comes from the path alone, matched without regard to case.
                    var dataType = GetFileDataType(details.FullPath);
                    Log.Message(TAG, string.Format("{0} file recieved, attempting to decode and save, Server: {1} User: {2}", dataType.ToString(),
                                                    details.ClientSettings.ServerName, details.ClientSettings.Credentials.UserName));
                    switch (dataType)
                    {
                        case FtpDataType.LoggedData:
                            SaveLoggedData(details, context);
                            break;
                        case FtpDataType.AlarmData:
                            SaveAlarmData(details, "ALARM", context);
                            break;
                        case FtpDataType.AlarmClearData:
                            SaveAlarmData(details, "ALMCLR", context);
                            break;
                        default:
                            Log.Message(TAG, "No action taken.");
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(TAG, e);
                }
            }
            }
            finally
            {
                padlock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Saves the logged data.
        /// </summary>
        /// <param name="details">The details.</param>
        private static void SaveLoggedData(ZallaTixStorage details, IDBAdapter context)
        {
            List<byte> bytes = new List<byte>(details.GetData());

            DeltaFile df = new DeltaFile(bytes);
            Site site = FindOrCreateSite(details, context);

            LoggedDataFileHandler.ProcessFile(site, df, context);
        }

        /// <summary>
        /// The interval argument plays no part in the match; the first function with the same data
        /// type, readings type and channel wins.
        /// </summary>
        private static LoggingFunction FindLoggingFunction(List<LoggingFunction> funcs, DataTypeEnum dataType,
            ReadingsTypeEnum readingsType, Xap.Foundation.TimeInterval interval, string channelIndex)
        {
            LoggingFunction func = funcs.FirstOrDefault(p => (p.DataTypeIndex == dataType) && (p.ReadingsType == readingsType) && p.ChannelIndex == channelIndex);
            return func;
        }

        private static LoggingFunction CreateNewLoggingFunction(UnitsEnum units, DataTypeEnum dataType,
            ReadingsTypeEnum readingType, string channelIndex)
        {
            LoggingFunction func = new LoggingFunction(
                dataType,
                units,
                channelIndex,
                readingType
                );
            return func;
        }

        private static Site FindOrCreateSite(ZallaTixStorage details, IDBAdapter context)
        {
            // Sites are matched on the serial-number folder name, compared as text against the
            // site's serial.
            Site site = context.GetSites().FirstOrDefault(p => p.SerialNumber.ToString() == details.SerialNumberFolder);

            if (site == null)
            {
                //Attempt to get the site name from the details if available
                var fileDetails = GetDetails(details.Details);

                    // The site name comes from the details file when one is present and non-empty,
                    // otherwise from the folder name.
                    site = new Site(
                        details.HasDetails && !string.IsNullOrEmpty(fileDetails.SiteName.Value) ? fileDetails.SiteName.Value : details.SerialNumberFolder, 
                        "Xap"
                        );

                    int siteSerial = 0;
                    // A folder name that is not an integer leaves the site serial unset, so the
                    // next file from that folder will not find this site and creates another.
                    if (int.TryParse(details.SerialNumberFolder, out siteSerial))
                    {
                        site.SerialNumber = siteSerial;
                    }
            }

            // Saves the site even when it already existed.
            context.SaveItem(site, false);
            return site;
        }

        private static FTPFileDetails GetDetails(IEnumerable<string> details)
        {
            FTPFileDetails detailsCommand = new FTPFileDetails();
            // The details lines are joined into one comma-separated string behind a fixed prefix
            // so FTPFileDetails can parse them as a single response.
            string allDetails = "dFRD=config\\details.txt,";

            foreach (var entry in details)
            {
                allDetails += string.Format("{0},", entry);
            }
            detailsCommand.Parse(allDetails, true);

            return detailsCommand;
        }

        private static void SaveAlarmData(ZallaTixStorage details, string alarmTypePrefix, IDBAdapter context)
        {
            Site site = FindOrCreateSite(details, context);
            SaveAlarmData(details.GetData(), alarmTypePrefix, site, context);
        }

        /// <summary>
        /// Saves the alarm data from the passed bytes
        /// </summary>
        /// <param name="ByteMessage">The byte message.</param>
        /// <param name="alarmTypePrefix">The alarm type prefix.</param>
        private static void SaveAlarmData(byte[] ByteMessage, string alarmTypePrefix, Site site, IDBAdapter context)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(ByteMessage);

            // BytesToString leaves i on the line's terminator, so the '\n' of a CR/LF pair reads as
            // an empty line, which is skipped.
            for (int i = 0; i < bytes.Count; i++)
            {
                string alarmString = DeltaFile.BytesToString(bytes, ref i, new char[] { '\r', '\n' });
                if (alarmString.Length == 0)
                    continue;

                SaveAlarmDataString(alarmString, alarmTypePrefix, site, context);
            }
        }

        private static void SaveAlarmDataString(string alarmString, string alarmTypePrefix, Site site, IDBAdapter context)
        {
            AlarmMessage alarmCommand = new AlarmMessage(alarmTypePrefix);
            alarmCommand.Parse(alarmString, true);

            Valmebex.Data.Alarm alarm = new Valmebex.Data.Alarm() { ParentSiteID = site.ID, TimeStamp = alarmCommand.AlarmDateTime, Description = alarmCommand.AlarmString };
            // NewAlarm is posted only after the alarm has been saved, so listeners can read it
            // back from the database.
            if (context.SaveItem(alarm))
            {
                Mediator.PostMessage<Xap.Application.EventArgs.NewAlarmEventArgs>(
                    MessageKeys.NewAlarm,
                    new Xap.Application.EventArgs.NewAlarmEventArgs() { Alarm = alarm });
            }
            else
            {
                Log.Error(TAG, "Failed to save alarm");
            }
        }

        /// <summary>
        /// Gets the type of the file data.
        /// </summary>
        /// <param name="fullPath">The full path of the file</param>
        /// <returns></returns>
        private static FtpDataType GetFileDataType(string fullPath)
        {
            // Checked first, so a path containing both "logdata" and an alarm word counts as
            // logged data.
            if (fullPath.ToLower().Contains("logdata".ToLower()))
            {
                return FtpDataType.LoggedData;
            }

            // "ALARM" is checked before "ALMCLR"; an ALMECO file is handled as an ordinary alarm.
            if (fullPath.ToLower().Contains("ALARM".ToLower()) ||
                fullPath.ToLower().Contains("ALMECO".ToLower()))
            {
                return FtpDataType.AlarmData;
            }

            if (fullPath.ToLower().Contains("ALMCLR".ToLower()))
            {
                return FtpDataType.AlarmClearData;
            }

            if (fullPath.ToLower().Contains("CMD".ToLower()))
            {
                return FtpDataType.CommandData;
            }
            return FtpDataType.Unknown;
        }

        /// <summary>
        /// Restarts the FTP client.
        /// </summary>
        private static void Restart()
        {
            // Start polls only when FTP is enabled, so a change that turns FTP on starts polling
            // and one that turns it off leaves it stopped.
            Log.Message(TAG, "Restarting FTP.");

            Stop();
            Start();
        }

        /// <summary>
        /// Stops the FTP client.
        /// </summary>
        public static void Stop()
        {
            if (client != null)
            {
                client.Shutdown();
                // NewFileReceived stays attached to the stopped client; Start builds a new one.
                client.ErrorOccurred -= client_ErrorOccurred;
            }
        }

        /// <summary>
        /// Handles the ErrorOccurred event of the client control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="error">The <see cref="Valmebex.Communications.FTP.FtpMessage" /> instance containing the event data.</param>
        private static void client_ErrorOccurred(object sender, FtpMessage error)
        {
            Log.Error(TAG, error.Message);
            Log.Error(TAG, error.Exception);
        }
    }
}
