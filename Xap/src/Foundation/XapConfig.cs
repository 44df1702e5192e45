/*
 * Holds a logger's whole configuration as device command objects plus a list of channels, and
 * exposes them as one command sequence. GetAllCommands joins the top-level commands with every
 * channel's commands, and ApplyCommandString, GetCommands and OverrideHasChanges all walk that
 * sequence. The top-level set is smaller when LoggerInformation does not report a modem, so
 * LoggerInformation should be filled before the set is read. Parsing LoggerTime records the local
 * time of that parse, and CurrentLoggerTime uses it to run the logger clock forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.DeviceCommands;
using Valmebex.Utilities;
using System.IO.Ports;

namespace Xap.Foundation
{
    public class XapConfig : ICommandProvider
    {
        /// <summary>
        /// Source name passed to every log call in this class.
        /// </summary>
        private const string TAG = "XapConfig";

        /// <summary>
        /// Derived-channel commands are kept by the extension filter only when the logger
        /// application version is at least this.
        /// </summary>
        public static readonly Version WASTE_WATER_VERSION = new Version(3,6);

        /// <summary>
        /// Local time of the latest LoggerTime parse, written only by LoggerTime_Parsed;
        /// CurrentLoggerTime measures elapsed time from it.
        /// </summary>
        private DateTime m_LastLoggerTimeParse;

        /// <summary>
        /// Filtered on each enumeration, so channels added to Channels later appear here too.
        /// </summary>
        public IEnumerable<AnalogueChannel> AnalogueChannels { get { return Channels.OfType<AnalogueChannel>(); } }

        public IEnumerable<DigitalChannel> DigitalChannels { get { return Channels.OfType<DigitalChannel>(); } }

        private List<Channel> m_Channels = new List<Channel>();
        /// <summary>
        /// Returns the backing list itself; SetupChannels in the extensions adds channels to it
        /// directly.
        /// </summary>
        public List<Channel> Channels { get { return m_Channels; } }

        public LoggerInformation LoggerInformation { get; private set; }

        public LoggingControl LoggingControl { get; private set; }

        public Name Name { get; private set; }

        public CommissioningMode CommisioningMode { get; private set; }

        public ModemPowerSchedule ModemPowerSchedule { get; private set; }

        public SMSConfiguration SMSConfiguration { get; private set; }

        public AnalogueBoostTime AnalogueBoostTime { get; private set; }
        
        public FTPConfigure FTPConfiguration { get; private set; }

        public HostBlock HostBlock { get; set; }

        public DigiSensorIndex SensorIndex { get; set; }

        public GPRSSyncScript GPRSScript { get; set; }

        public DateAndTime LoggerTime { get; set; }

        /// <summary>
        /// When true, ProgramTo sends a time sync with DoSync off instead of the fixed sync
        /// schedule.
        /// </summary>
        public bool DisableGPRSScript = false;

        /// <summary>
        /// Estimates the logger's clock now from the last parsed date and time plus the local time
        /// elapsed since that parse.
        /// </summary>
        public DateTime CurrentLoggerTime
        {
            get
            {
                DateTime date = LoggerTime.LoggerDate.Value;
                DateTime time = LoggerTime.LoggerTime.Value;
                // Only the time of day is taken from LoggerTime, so a date of 10 Jan, a time of
                // 08:00 and a parse 90 seconds ago give 10 Jan 08:01:30 on the next line.
                DateTime dateTime = date.Add(time.TimeOfDay);
                return dateTime.Add(DateTime.Now.Subtract(m_LastLoggerTimeParse));
            }
        }

        public XapConfig()
        {
            LoggerInformation = new LoggerInformation();
            LoggingControl = new LoggingControl();
            Name = new Name();
            CommisioningMode = new CommissioningMode();
            ModemPowerSchedule = new ModemPowerSchedule();
            SMSConfiguration = new SMSConfiguration();
            LoggerTime = new DateAndTime();
            AnalogueBoostTime = new AnalogueBoostTime();
            FTPConfiguration = new FTPConfigure();
            HostBlock = new HostBlock();
            GPRSScript = new GPRSSyncScript();
            SensorIndex = new DigiSensorIndex();


            // Hooked here so that every parse of LoggerTime, from any path, refreshes
            // m_LastLoggerTimeParse.
            LoggerTime.Parsed += new EventHandler<CommandParsedEventArgs>(LoggerTime_Parsed);
        }

        /// <summary>
        /// With a modem, returns 12 commands; without one, returns 7, leaving out CommisioningMode,
        /// ModemPowerSchedule, SMSConfiguration, FTPConfiguration and GPRSScript.
        /// </summary>
        private IEnumerable<XapCommand> GetBasicCommands()
        {
            if (LoggerInformation.HasModem.Value == true && LoggerInformation.HasModem.Value != null)
            {
                return new XapCommand[]
                {
                    LoggerInformation,
                    LoggingControl,
                    LoggerTime,
                    Name,
                    CommisioningMode,
                    ModemPowerSchedule,
                    SMSConfiguration,
                    AnalogueBoostTime,
                    FTPConfiguration,
                    HostBlock, 
                    GPRSScript,
                    SensorIndex
                }; 
            }

            return new XapCommand[]
            {
                LoggerInformation,
                LoggingControl,
                LoggerTime,
                Name,
                AnalogueBoostTime,
                HostBlock, SensorIndex
            };
        }

        /// <summary>
        /// Tries commands in GetAllCommands order; the first whose prefix matches and whose Parse
        /// succeeds ends the search with true. A parse failure is logged and later commands with a
        /// matching prefix are still tried, and false means none took the string.
        /// </summary>
        public bool ApplyCommandString(string content, bool acceptChanges = true)
        {
            IEnumerable<XapCommand> commands = GetAllCommands();

            foreach (XapCommand command in commands)
            {
                if (command.VerifyPrefix(content))
                {
                    try
                    {
                        command.Parse(content, acceptChanges);
                        return true;
                    }
                    catch (XapCommandException e)
                    {
                        Valmebex.Utilities.Log.Error(TAG, "Error parsing command string. Found command but failed to parse.");
                        Valmebex.Utilities.Log.Error(TAG, e);
                    }
                }
            }

            return false;
        }

        public IEnumerable<XapCommand> GetAllCommands()
        {
            if (LoggerInformation.HasModem.Value == true && LoggerInformation.HasModem.Value != null)
            {
                // The lambda's assignment yields true, so All never stops early and sets HasModem
                // on every channel.
                Channels.All(p => p.HasModem = true);
            }
            
            // The top-level array is built now, but the channel commands are only gathered when
            // the caller enumerates the result.
            var commands = GetBasicCommands().Concat(Channels.SelectMany(p => p.GetAllCommands()));
            return commands;
        }

        public IEnumerable<XapCommand> GetCommands(CommandProviderArgs args)
        {
            // Commands are offered only in phase 0. Any other phase gets null, not an empty
            // sequence. A channel's own phase 0 commands are already in GetAllCommands, so each
            // command is offered once.
            if (args.Phase == 0)
            {
                return GetAllCommands().Concat(Channels.SelectMany(p => p.GetCommands(args))).Distinct();
            }
            return null;
        }

        /// <summary>
        /// Each command accepts its changes before its fields get the forced state, so afterwards
        /// the forced state alone decides how the fields report changes.
        /// </summary>
        public void OverrideHasChanges(bool? state)
        {
            foreach (XapCommand command in GetAllCommands())
            {
                command.AcceptChanges();
                foreach (FieldBase field in command.Fields)
                {
                    field.ForceChangedState = state;
                }
            }
        }

        /// <summary>
        /// Stamps the local time of the parse; CurrentLoggerTime adds the time elapsed since then.
        /// </summary>
        private void LoggerTime_Parsed(object sender, CommandParsedEventArgs e)
        {
            m_LastLoggerTimeParse = DateTime.Now;
        }
    }
}
