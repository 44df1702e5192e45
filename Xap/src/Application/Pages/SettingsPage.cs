/*
 * Edits the application's communication settings and default measurement choices as one page. The
 * constructor builds the digital and analogue data-type option lists and remembers the page that
 * was current. It then copies values out of Settings.Current into bindable properties through
 * LoadSettings. The view edits those properties and the FTP connection list through the relay
 * commands. Accept runs ApplySettings, which writes every value back into Settings.Current, saves
 * it, posts SettingsChanged and returns to the remembered page. Cancel reloads the stored values,
 * dropping any edits, and navigates back.
 */
namespace Xap.Application.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Valmebex.Data;
    using Valmebex.MVVM;
    using Valmebex.MVVM.Messaging;
    using Valmebex.Utilities;
    using Xap.Application.ViewModels;
    using Xap.Foundation;
    using Xap.Foundation.Commands;
    using System.Threading;

    public class SettingsPage : Page
    {
        /// <summary>
        /// Log source tag passed to every log call in this page.
        /// </summary>
        const string TAG = "Settings Page";

        RelayCommand m_Edit;
        public RelayCommand Edit
        {
            get { return m_Edit; }
            set { m_Edit = value; OnPropertyChanged(() => Edit); }
        }

        RelayCommand m_CancelCommand;
        public RelayCommand CancelCommand
        {
            get { return m_CancelCommand; }
            set { m_CancelCommand = value; OnPropertyChanged(() => CancelCommand); }
        }

        RelayCommand m_AcceptCommand;
        public RelayCommand AcceptCommand
        {
            get { return m_AcceptCommand; }
            set { m_AcceptCommand = value; OnPropertyChanged(() => AcceptCommand); }
        }

        RelayCommand m_AddNewFTPServerCommand;
        public RelayCommand AddNewFTPServerCommand
        {
            get { return m_AddNewFTPServerCommand; }
            set { m_AddNewFTPServerCommand = value; OnPropertyChanged(() => AddNewFTPServerCommand); }
        }

        RelayCommand m_DeleteFTPServerCommand;
        public RelayCommand DeleteFTPServerCommand
        {
            get { return m_DeleteFTPServerCommand; }
            set { m_DeleteFTPServerCommand = value; OnPropertyChanged(() => DeleteFTPServerCommand); }
        }

        RelayCommand m_ProgramGPRSCommand;
        public RelayCommand ProgramGPRSCommand
        {
            get { return m_ProgramGPRSCommand; }
            set { m_ProgramGPRSCommand = value; OnPropertyChanged(() => ProgramGPRSCommand); }

        }

        public SettingsPage(SynchronizationContext context)
        {
            DisplayName = Properties.Resources.sSettings_Header;

            FTPSettings = new ViewModelCollection<FTPConnectionViewModel>(context);
            // Reloading before leaving discards unsaved edits, so the page shows the stored values
            // if it is shown again.
            CancelCommand = new RelayCommand((p) => { LoadSettings(); Nav.Service.NavigateBack(); });
            // Accept can execute only while IsPageValid returns true.
            AcceptCommand = new RelayCommand((p) => ApplySettings(), (p) => IsPageValid());
            AddNewFTPServerCommand = new RelayCommand((p) => AddNewFTPSetting());
            // The command is enabled only when the view passes a parameter. A parameter that is
            // not an FTPConnectionViewModel becomes null through the as cast.
            DeleteFTPServerCommand = new RelayCommand((p) => DeleteFTPSetting(p as FTPConnectionViewModel),
                (p) => p != null);
            ProgramGPRSCommand = new RelayCommand((p) => Program());

            // Each digital type gets only the totaliser units whose DataTypes list contains that
            // type. The inner Where is lazy, so it is re-evaluated against
            // Settings.Current.TotaliserUnits on each enumeration. ToArray fixes only the outer
            // list of types.
            DigitalDataTypes = Settings.Current.DigitalDataTypes.Select(dt =>
                 new DataTypeViewModel((DataType)dt)
                 {
                     TotaliserUnits = Settings.Current.TotaliserUnits.Where(p => p.DataTypes.Any(t => t.Value == dt))
                 }).ToArray();

            AnalogueDataTypes = Settings.Current.AnalogueDataTypes.Select(p =>
                new DataTypeViewModel((DataType)p)).ToArray();

            // Captured once at construction so that ApplySettings can navigate back to the page
            // that preceded this one.
            previousPage = Nav.Service.CurrentItem;

            // This call must come after the type lists and FTPSettings exist. LoadSettings clears
            // FTPSettings and calls First on both type lists and on their units.
            LoadSettings();
        }

        void Program()
        {
            // Constructs a GPRSCredentials instance and keeps no reference to it.
            new GPRSCredentials();
        }

        int m_FTPollTime;
        public int FTPPollTime
        {
            get { return m_FTPollTime; }
            set { m_FTPollTime = value; OnPropertyChanged(() => FTPPollTime); }
        }

        bool m_UseFTP;
        public bool UseFTP
        {
            get { return m_UseFTP; }
            set { m_UseFTP = value; OnPropertyChanged(() => UseFTP); }
        }

        bool m_UseSMS;
        public bool UseSMS
        {
            get { return m_UseSMS; }
            set { m_UseSMS = value; OnPropertyChanged(() => UseSMS); }
        }

        string m_DefaultHostNumber;
        public string DefaultHostNumber
        {
            get { return m_DefaultHostNumber; }
            set { m_DefaultHostNumber = value; OnPropertyChanged(() => DefaultHostNumber); }
        }

        int m_DefaultPortNumber;
        public int DefaultPortNumber
        {
            get { return m_DefaultPortNumber; }
            set { m_DefaultPortNumber = value; OnPropertyChanged(() => DefaultPortNumber); }
        }

        bool m_DefaultToFTP;
        public bool DefaultToFTP
        {
            get { return m_DefaultToFTP; }
            set { m_DefaultToFTP = value; OnPropertyChanged(() => DefaultToFTP); }
        }

        TimeInterval m_DefaultTransmissionInterval;
        public TimeInterval DefaultTransmissionInterval
        {
            get { return m_DefaultTransmissionInterval; }
            set { m_DefaultTransmissionInterval = value; OnPropertyChanged(() => DefaultTransmissionInterval); }
        }

        FTPConnectionViewModel m_DefaultFTPConnection;
        public FTPConnectionViewModel DefaultFTPConnection
        {
            get { return m_DefaultFTPConnection; }
            set { m_DefaultFTPConnection = value; OnPropertyChanged(() => DefaultFTPConnection); }
        }

        DataTypeViewModel m_DefaultDigitalDataType;
        public DataTypeViewModel DefaultDigitalDataType
        {
            get { return m_DefaultDigitalDataType; }
            set
            {
                m_DefaultDigitalDataType = value;
                // Switching type keeps the current unit and totaliser unit when the new type
                // offers them. Otherwise each falls back to the type's first entry, or to null if
                // the type has none. For example, moving to a type whose Units lack the selected
                // unit selects that type's first unit.
                if (value != null)
                {
                    if (!(value.Units).Contains(DefaultDigitalUnit))
                        DefaultDigitalUnit = value.Units.FirstOrDefault();
                    if (!(value.TotaliserUnits).Contains(DefaultTotaliserUnit))
                        DefaultTotaliserUnit = value.TotaliserUnits.FirstOrDefault();
                }
                OnPropertyChanged(() => DefaultDigitalDataType);
            }
        }


        Unit m_DefaultDigitalUnit;
        public Unit DefaultDigitalUnit
        {
            get { return m_DefaultDigitalUnit; }
            set { m_DefaultDigitalUnit = value; OnPropertyChanged(() => DefaultDigitalUnit); }
        }

        Unit m_DefaultAnalogueUnit;
        public Unit DefaultAnalogueUnit
        {
            get { return m_DefaultAnalogueUnit; }
            set { m_DefaultAnalogueUnit = value; OnPropertyChanged(() => DefaultAnalogueUnit); }
        }

        DataTypeViewModel m_DefaultAnalogueDataType;
        public DataTypeViewModel DefaultAnalogueDataType
        {
            get { return m_DefaultAnalogueDataType; }
            set
            {
                m_DefaultAnalogueDataType = value;
                // This follows the same rule as the digital setter, but analogue types have no
                // totaliser units to adjust.
                if (value != null) if (!(value.Units).Contains(DefaultAnalogueUnit))
                        DefaultAnalogueUnit = value.Units.FirstOrDefault();
                OnPropertyChanged(() => DefaultAnalogueDataType);
            }
        }


        TotaliserUnit m_DefaultTotaliserUnit;
        public TotaliserUnit DefaultTotaliserUnit
        {
            get { return m_DefaultTotaliserUnit; }
            set { m_DefaultTotaliserUnit = value; OnPropertyChanged(() => DefaultTotaliserUnit); }
        }

        IEnumerable<DataTypeViewModel> m_DigitalDataTypes;
        public IEnumerable<DataTypeViewModel> DigitalDataTypes
        {
            get { return m_DigitalDataTypes; }
            set { m_DigitalDataTypes = value; OnPropertyChanged(() => DigitalDataTypes); }
        }

        IEnumerable<DataTypeViewModel> m_AnalogueDataTypes;
        public IEnumerable<DataTypeViewModel> AnalogueDataTypes
        {
            get { return m_AnalogueDataTypes; }
            set { m_AnalogueDataTypes = value; OnPropertyChanged(() => AnalogueDataTypes); }
        }

        ViewModelCollection<FTPConnectionViewModel> m_FTPSettings;
        public ViewModelCollection<FTPConnectionViewModel> FTPSettings
        {
            get { return m_FTPSettings; }
            private set { m_FTPSettings = value; OnPropertyChanged(() => FTPSettings); }
        }

        string m_SMSHostUri;
        public string SMSHostUri
        {
            get { return m_SMSHostUri; }
            set { m_SMSHostUri = value; OnPropertyChanged(() => SMSHostUri); }

        }

        int m_SMSHostPort;
        public int SMSPort
        {
            get { return m_SMSHostPort; }
            set { m_SMSHostPort = value; OnPropertyChanged(() => SMSPort); }
        }

        Page previousPage;

        void ApplySettings()
        {
            Log.Message(TAG, "Applying settings");

            Settings.Current.UseSMS = UseSMS;
            Settings.Current.SMS.Host = SMSHostUri;
            Settings.Current.SMS.Port = SMSPort;

            Settings.Current.UseFTP = UseFTP;
            Settings.Current.FTPPollTime = FTPPollTime;
            // The stored list is replaced wholesale with fresh Settings.FTPConnection copies.
            // Later edits to the view models do not reach Settings until Accept runs again.
            Settings.Current.FTPConnections.Clear();
            Settings.Current.FTPConnections.AddRange(
                FTPSettings.Select(p => new Settings.FTPConnection { Address = p.Address, Username = p.Username, Password = p.Password }));

            // These lines dereference the selected types, units and totaliser unit without checks.
            // They rely on the non-null selections that LoadSettings makes.
            Settings.Current.DefaultAnalogueDataType = DefaultAnalogueDataType.DataType.Value;
            Settings.Current.DefaultAnalogueUnit = DefaultAnalogueUnit.Enum;

            Settings.Current.DefaultDigitalDataType = DefaultDigitalDataType.DataType.Value;
            Settings.Current.DefaultDigitalUnit = DefaultDigitalUnit.Enum;

            Settings.Current.DefaultHostNumber = DefaultHostNumber;
            Settings.Current.DefaultTransferByFTP = DefaultToFTP;
            Settings.Current.DefaultTransmissionInterval = DefaultTransmissionInterval;
            Settings.Current.DefaultTotaliserUnitIndex = DefaultTotaliserUnit.Index;

            // A null selection clears the stored default rather than leaving the previous one in
            // place.
            if (DefaultFTPConnection != null)
                Settings.Current.DefaultFTPConnection = new Settings.FTPConnection
                {
                    Address = DefaultFTPConnection.Address,
                    Password = DefaultFTPConnection.Password,
                    Username = DefaultFTPConnection.Username

                };
            else
            {
                Settings.Current.DefaultFTPConnection = null;
            }

            // Settings.Current is fully updated and saved before the SettingsChanged message goes
            // out.
            Settings.Save();

            Mediator.PostMessage(MessageKeys.SettingsChanged);

            // Returns to the page captured in the constructor.
            Nav.Service.NavigateTo(previousPage, true);
        }




        void LoadSettings()
        {
            SMSHostUri = Settings.Current.SMS.Host;
            SMSPort = Settings.Current.SMS.Port;

            // The list is rebuilt from copies, so the page's connection objects are separate from
            // the stored ones. Cancel can therefore discard edits simply by reloading.
            FTPSettings.Clear();
            FTPSettings.AddRange(Settings.Current.FTPConnections.Select(
                p => new FTPConnectionViewModel { Address = p.Address, Username = p.Username, Password = p.Password }));
            UseFTP = Settings.Current.UseFTP;

            UseSMS = Settings.Current.UseSMS;
            FTPPollTime = Settings.Current.FTPPollTime;

            DefaultHostNumber = Settings.Current.DefaultHostNumber;
            DefaultToFTP = Settings.Current.DefaultTransferByFTP;
            DefaultTransmissionInterval = Settings.Current.DefaultTransmissionInterval;

            // DefaultPortNumber is filled from the SMS port, the same source as SMSPort.
            DefaultPortNumber = Settings.Current.SMS.Port;

            // Each lookup falls back to the list's first entry when the stored value has no match.
            // The fallback First() is evaluated as an argument before DefaultIfEmpty runs, so
            // every list must be non-empty even when a match exists. The type is assigned before
            // its unit, so the stored unit replaces whatever the type setter chose.
            DefaultDigitalDataType = DigitalDataTypes.Where(p => p.DataType == Settings.Current.DefaultDigitalDataType)
                .DefaultIfEmpty(DigitalDataTypes.First()).First();

            DefaultDigitalUnit = DefaultDigitalDataType.Units.Where(p => p.Enum == Settings.Current.DefaultDigitalUnit)
                .DefaultIfEmpty(DefaultDigitalDataType.Units.First()).First();

            // Totaliser units are matched by Index, which is the value ApplySettings stores as
            // DefaultTotaliserUnitIndex.
            DefaultTotaliserUnit = DefaultDigitalDataType.TotaliserUnits.Where(p => p.Index == Settings.Current.DefaultTotaliserUnitIndex)
                .DefaultIfEmpty(DefaultDigitalDataType.TotaliserUnits.First()).First();

            DefaultAnalogueDataType = AnalogueDataTypes.Where(p => p.DataType == Settings.Current.DefaultAnalogueDataType)
                .DefaultIfEmpty(AnalogueDataTypes.First()).First();

            DefaultAnalogueUnit = DefaultAnalogueDataType.Units.Where(p => p.Enum == Settings.Current.DefaultAnalogueUnit)
                .DefaultIfEmpty(DefaultAnalogueDataType.Units.First()).First();

            // The default connection is matched on address, username and password together. It is
            // null when no default is stored or no entry matches. Among duplicate entries, the
            // first one wins.
            DefaultFTPConnection = FTPSettings.FirstOrDefault(p => Settings.Current.DefaultFTPConnection != null
                && p.Username == Settings.Current.DefaultFTPConnection.Username
                && p.Password == Settings.Current.DefaultFTPConnection.Password
                && p.Address == Settings.Current.DefaultFTPConnection.Address);
        }

        void AddNewFTPSetting()
        {
            // A new entry has only Address set, to a preset value, and the user fills in the rest.
            FTPSettings.Add(new FTPConnectionViewModel { Address = "ftp://datahost.example" });
        }

        void DeleteFTPSetting(FTPConnectionViewModel connection)
        {
            // Any exception thrown by Remove is logged as a warning and an error, and is not
            // rethrown.
            try { FTPSettings.Remove(connection); }
            catch (Exception exception)
            {
                Log.Warning(TAG, "Error occured removing ftp settings");
                Log.Error(TAG, exception);
            }
        }

        bool IsPageValid()
        {
            // Both the page's own validation and every FTP entry's validation must pass. An empty
            // FTP list adds no condition.
            if (!ValidationOK)
                return false;

            if (FTPSettings.Any(p => !p.ValidationOK))
                return false;

            return true;
        }
    }
}
