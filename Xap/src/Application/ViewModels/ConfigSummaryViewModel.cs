using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;
using Xap.Application.Pages.Programming;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Properties;
namespace Xap.Application.ViewModels {
	/// <summary>
	/// Config item that displays the name, serialnumber and logger type and firmware version of the attached logger, as well as the signal strength, battery status and channel readings.
	/// </summary>
	public class ConfigSummaryViewModel : ViewModel {
		#region Constants

		private const string TAG = "ConfigSummaryVM";

		private const int UPDATE_TOAST_DELAY = 5;

		#endregion Constants

		#region data members

		private XapConfig m_Config;
		private System.Threading.Timer m_ImmediatevaluesTimer;
		private XapDevice m_Device;
		private SynchronizationContext m_Context;
		private DateTime m_LastToastTime;
		private bool m_HasChannels;
		private bool m_batteryLow = false;
		private string m_SiteName;
		private string m_LoggerType;
		private string m_SerialNumber;
		private bool m_IsBusy;
		private bool m_IsPopulated;
		private object toastLoacker = new object();
		private ContextCollection<DigitalSummaryViewModel> m_DispDigitalValues;
		private string m_Version;
		private string m_SignalStrength;
		private Brush m_batteryTextColour = Brushes.Green;

		/// <summary>
		/// The analog channel values.
		/// </summary>
		private ContextCollection<AnalogSummaryViewModel> m_DispAnalogValues;

		#endregion data members

		#region properties

		/// <summary>
		/// Gets whether or not there are any channels to display.
		/// </summary>
		/// <value><c>true</c> if there are channels to display; otherwise, <c>false</c>.</value>
		public bool HasChannels {
			get {
				return m_HasChannels;
			}
			private set {
				m_HasChannels = value;
				OnPropertyChanged(() => this.HasChannels);
			}
		}

		public bool BatteryNotLow {
			get { return !BatteryLow; }
		}

		public bool BatteryLow {
			get { return m_batteryLow; }
			set {
				m_batteryLow = value;
				OnPropertyChanged(() => this.BatteryLow);
				OnPropertyChanged(() => this.BatteryNotLow);
			}
		}

		/// <summary>
		/// Sitename of the logger
		/// </summary>
		public string SiteName {
			get {
				return m_SiteName;
			}
			set {
				m_SiteName = value;
				OnPropertyChanged(() => this.SiteName);
			}
		}

		/// <summary>
		/// The LoggerType of the logger
		/// </summary>
		public string LoggerType {
			get {
				return m_LoggerType;
			}
			set {
				m_LoggerType = value;
				OnPropertyChanged(() => this.LoggerType);
			}
		}

		/// <summary>
		/// Serial Number of the logger
		/// </summary>
		public string DisplaySerialNumber {
			get {
				if (m_SerialNumber == null || m_SerialNumber == "") {
					return "";
				}
				else {
					return "SN" + m_SerialNumber;
				}
			}
		}

		public string SerialNumber {
			get {
				return m_SerialNumber;
			}
			set {
				m_SerialNumber = value;
				OnPropertyChanged(() => this.SerialNumber);
				OnPropertyChanged(() => this.DisplaySerialNumber);
			}
		}

		/// <summary>
		/// determine if the logger is busy being queried
		/// </summary>
		public bool IsBusy {
			get {
				return m_IsBusy;
			}
			set {
				m_IsBusy = value;
				OnPropertyChanged(() => this.IsBusy);
			}
		}

		/// <summary>
		/// Has the viewmodel beem populated with information from the logger
		/// </summary>
		public bool IsPopulated {
			get {
				return m_IsPopulated;
			}
			set {
				m_IsPopulated = value;
				OnPropertyChanged(() => this.IsPopulated);
			}
		}

		/// <summary>
		/// Digital values and readings of the logger
		/// </summary>
		public ContextCollection<DigitalSummaryViewModel> DispDigitalValues {
			get {
				return m_DispDigitalValues;
			}
			set {
				m_DispDigitalValues = value;
				OnPropertyChanged(() => this.DispDigitalValues);
			}
		}

		/// <summary>
		/// Firmware version of the attached logger.
		/// </summary>
		public string Version {
			get {
				return m_Version;
			}
			set {
				m_Version = value;
				OnPropertyChanged(() => this.Version);
			}
		}

		/// <summary>
		/// Signal strength of the attached logger.
		/// </summary>
		public string SignalStrength {
			get {
				return m_SignalStrength;
			}
			set {
				m_SignalStrength = value;
				OnPropertyChanged(() => this.SignalStrength);
			}
		}

		/// <summary>
		/// Analog Values shown on the screen
		/// </summary>
		public ContextCollection<AnalogSummaryViewModel> DispAnalogValues {
			get {
				return m_DispAnalogValues;
			}
			set {
				m_DispAnalogValues = value;
				OnPropertyChanged(() => this.DispAnalogValues);
			}
		}

		#endregion properties

		#region methods

		/// <summary>
		/// Stops the immediate values timer
		/// </summary>
		public void StopTimer() {
			if (m_ImmediatevaluesTimer != null) {
				m_ImmediatevaluesTimer.Change(Timeout.Infinite, Timeout.Infinite);
				m_ImmediatevaluesTimer.Dispose();
				m_ImmediatevaluesTimer = null;
			}
		}

		readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Xap.Application.ViewModels.ConfigSummaryViewModel"/> class.
		/// </summary>
		/// <param name="device">Attached logger.</param>
		/// <param name="context">Synchronization context used by the displayed collections.</param>
		public ConfigSummaryViewModel(XapDevice device, SynchronizationContext context) {
			m_Device = device;
			m_Context = context;
			DispDigitalValues = new ContextCollection<DigitalSummaryViewModel>(context);
			DispAnalogValues = new ContextCollection<AnalogSummaryViewModel>(context);
		}

		/// <summary>
		/// Starts the timer that updates the immediate values.
		/// </summary>
		public void StartTimer() {
			TimerCallback callback = (p => { this.UpdateValues(); });
			m_ImmediatevaluesTimer = new System.Threading.Timer(callback, null, 5000, Timeout.Infinite);
		}

		/// <summary>
		/// Reads the analog and Digital value, and the state of the battery of the logger
		/// </summary>
		private void UpdateValues() {
			if (!m_Device.Connected) {
				return;
			}
			// Every refresh runs under this write lock, so a timer tick and a task from
			// UpdateValuesAsync never touch the device or the collections at the same time.
			locker.EnterWriteLock();

			try {
				// The first successful pass reads the config from the logger. IsPopulated is set only
				// once a whole pass succeeds, so a failed pass repopulates on the next tick, which
				// this one-second setting keeps armed should Populate or ProgramChanges throw.
				if (m_ImmediatevaluesTimer != null) {
					m_ImmediatevaluesTimer.Change(1000, Timeout.Infinite);
				}
				if (!IsPopulated) {
					IsBusy = true;
					Populate();
				}
				// Edits made on screen are written to the logger before the new readings are
				// taken, so the readings reflect the new settings.
				ProgramChanges();
				ImmediateValues m_Command = new ImmediateValues();

				// The timer fires once, not on a period. Pushing the next tick out by a second
				// during the query keeps it from firing again while this pass holds the lock.
				if (m_ImmediatevaluesTimer != null) {
					m_ImmediatevaluesTimer.Change(1000, Timeout.Infinite);
				}

				m_Device.SendCommand(m_Command, CommandFormat.Query, true);
				double batteryVoltage = m_Command.LoggerBatteryVolts.Value;

				// A PrimeLog counts as low at 3.3 V or less, and a logger with a modem at 6.0 V or
				// less. Any other logger keeps its previous BatteryLow value.
				if (m_Device.LoggerInformation.LoggerType.ToString().Contains("PrimeLog")) {
					if (batteryVoltage <= 3.3) {
						BatteryLow = true;
					}
					else {
						BatteryLow = false;
					}
				}
				else if (m_Device.LoggerInformation.HasModem.Value == true) {
					if (batteryVoltage <= 6.0) {
						BatteryLow = true;
					}
					else {
						BatteryLow = false;
					}
				}

				// The one-shot timer is re-armed for five seconds only when the pass succeeds.
				// After an exception the last setting of one second stays in place, so the next
				// attempt comes sooner.
				if (m_ImmediatevaluesTimer != null) {
					m_ImmediatevaluesTimer.Change(5000, Timeout.Infinite);
				}

				UpdateImmediateValuesToScreen();

				// This must follow UpdateImmediateValuesToScreen so the check sees the channels
				// that were just added.
				HasChannels = DispAnalogValues.Any() || DispDigitalValues.Any();
				IsBusy = false;
				IsPopulated = true;
			}
			catch (Exception ex) {
				Log.Error(TAG, "Error occured reading Immediate values from logger", ex);
			}
			finally {
				locker.ExitWriteLock();
			}
		}

		/// <summary>
		/// Queries the immediate values from the logger, adds any new channel view models to the screen and updates the signal strength.
		/// </summary>
		private void UpdateImmediateValuesToScreen() {

			ImmediateValues m_Command = new ImmediateValues();
			m_Device.SendCommand(m_Command, CommandFormat.Query, true);

			//Digital
			IEnumerable<DigitalSummaryViewModel> digitalVMs = this.CreateDigitalVMs(m_Command);
			// Only new view models are added. Existing ones are updated in place by
			// CreateDigitalVMs, so nothing is added twice.
			m_DispDigitalValues.AddRange(digitalVMs.Where(p => !m_DispDigitalValues.Contains(p)));

			//Analog
			var analogVMs = this.CreateAnalogVMs(m_Command);
			m_DispAnalogValues.AddRange(analogVMs.Where(p => !m_DispAnalogValues.Contains(p)));

			// The reading is scaled by 100, so 0.75 is shown as "75".
			this.SignalStrength = (100 * m_Command.SignalStrength.Value).ToString();
		}

		/// <summary>
		/// Programs the view models changes into the logger and sends a toast message.
		/// </summary>
		/// <returns></returns>
		private bool ProgramChanges() {
			foreach (DigitalSummaryViewModel itm in m_DispDigitalValues) {
				itm.ApplySettingConfigSummary(itm.ShowTwoDigitalReadings);
			}

			foreach (AnalogSummaryViewModel itm in m_DispAnalogValues) {
				itm.ApplySettings();
			}

			//Program any changed vms
			XapCommand[] modifiedVms = m_Config.GetAllCommands().Where(p => p.HasChanges).ToArray();
			if (modifiedVms.Any()) {
				foreach (XapCommand vm in modifiedVms) {
					m_Device.SendCommand(vm, CommandFormat.Normal, true);
				}

				ShowUpdateToast();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shows the update toast.
		/// </summary>
		/// <remarks>Only shows if the time that has elapsed since updating the config on the screen exceeds the update threshold. This prevents many toast messages being sent when adjusting alot of command values. Instead, one message is set.</remarks>
		private void ShowUpdateToast() {
			// The toast is rate limited to one per UPDATE_TOAST_DELAY seconds. On the first call
			// m_LastToastTime is DateTime.MinValue, so that toast always shows.
			if (DateTime.Now.Subtract(m_LastToastTime).TotalSeconds > UPDATE_TOAST_DELAY) {
				m_LastToastTime = DateTime.Now;
				var toast = new Toast(Toast.SHORT) { DisplayName = Resources.sLoggerUpdated };
				Mediator.PostMessage(MessageKeys.ShowToast, toast);
			}
		}

		/// <summary>
		/// Populates the private immediate value viewmodels required, then populates the device from the attached logger.
		/// </summary>
		private void PopulateConfig() {
			try {
				m_Config = new XapConfig();
				m_Config.SetupChannels(m_Device);

				//Query All commands associated with the immediate values.
				var commandTypes = new[] { 
					typeof(LoggerInformation), 
					typeof(DigitalChannelConfiguration),
					typeof(Totaliser),
					typeof(AnalogueChannelConfiguration), 
					typeof(ImmediateValues) };
				// Only these command types are read at populate time. A failure on one command is
				// swallowed, so the others still load.
				var immediateValueCommands = m_Config.GetAllCommands().Where(p => commandTypes.Contains(p.GetType()));
				foreach (var command in immediateValueCommands) {
					try {
						m_Device.QueryCommand(command);
					}
					catch {
					}
				}

			}
			catch (Exception ex) {
				Log.Error(TAG, "Error occured reading Immediate values from logger", ex);
			}
		}

		/// <summary>
		/// Updates the values in an asynchronous manner
		/// </summary>
		/// <returns></returns>
		public System.Threading.Tasks.Task UpdateValuesAsync() {
			// The task is returned unstarted. The caller must Start it.
			return new System.Threading.Tasks.Task(() => {
				UpdateValues();
			});
		}

		/// <summary>
		/// Works out between the immediate values and configuration of the attached logger what DigitalSummaryViewModels need to be created.
		/// </summary>
		/// <param name="ImmedValues">Immediate values reading.</param>
		/// <returns>An Enumeration of DigitalSummaryViewModels that should be displayed.</returns>
		private IEnumerable<DigitalSummaryViewModel> CreateDigitalVMs(ImmediateValues ImmedValues) {
			var digitalVMs = new List<DigitalSummaryViewModel>();
			foreach (DigitalChannelValue DigitalChannel in ImmedValues.DigitalValues) {
				var dc = m_Config.DigitalChannels.FirstOrDefault(p => p.Index.ChannelNumber == DigitalChannel.ChannelIndex && p.Index.ChannelType == ChannelType.Digital);
				if (dc != null) {
					DigitalSummaryViewModel itm = null;
					// SensorIndex is queried for each digital channel. AcceptChanges clears its
					// change flag, so ProgramChanges does not write the value straight back.
					m_Device.QueryCommand(m_Config.SensorIndex);
					int sensorIndexA = m_Config.SensorIndex.SensorIndexA.Value;
					bool bEnabled = m_Config.SensorIndex.BEnabled.Value.Value;
					m_Config.SensorIndex.AcceptChanges();

					// An existing view model for the channel number is reused, so user edits and
					// meter readings survive between refreshes.
					if ((itm = m_DispDigitalValues.FirstOrDefault(p => p.Channel.Index.ChannelNumber == DigitalChannel.ChannelIndex)) == null) {
						TimeInterval[] TimeIntervals = ChannelConfigPage.GetAllLogIntervals();
						itm = new DigitalSummaryViewModel(dc, m_Context, m_Device, TimeIntervals, sensorIndexA, bEnabled);
						itm.Description = new Valmebex.Data.DataType(dc.DigitalCommand.DataTypeEnum.Value).Description;
						itm.Populate();
					}

					itm.IsDualChannel = itm.CalcDualChannel();

					// This assigns rather than compares: HasValueA takes ValueExists, and the
					// block runs when it is true.
					if (itm.HasValueA = DigitalChannel.ValueExists) {
						digitalVMs.Add(itm);
						// The value is rounded to 3 decimals before conversion to float, so
						// 12.34567 becomes 12.346.
						itm.ValueA = Convert.ToSingle(Math.Round((double)(DigitalChannel.Value), 3));
						itm.UnitsSelector.SelectedUnits = DigitalChannel.Units;
					}
					// This is also an assignment. A channel with both A and B is added twice; the
					// Distinct call at the end removes the duplicate.
					if (itm.HasValueB = DigitalChannel.HasSubChannel) {
						digitalVMs.Add(itm);
						itm.ValueB = Convert.ToSingle(Math.Round((double)(DigitalChannel.SubChannelValue), 3));
					}

					// Only B's units can be edited, and only when B has a value and A does not. In
					// every other case A's units are editable.
					itm.AllowValueBUnitEdit = !itm.HasValueA && itm.HasValueB;
					itm.AllowValueAUnitEdit = !itm.AllowValueBUnitEdit;

					// A failed totaliser query is logged and leaves the previous meter readings on
					// screen without stopping the refresh.
					try {
						var command = new Totaliser(DigitalChannel.ChannelIndex);
						m_Device.SendCommand(command, CommandFormat.Query, true);
						itm.UpdateDisplayMeterReadingA(command.CurrentValueA.Value + command.FractionalA.Value);
						itm.UpdateDisplayMeterReadingB(command.CurrentValueB.Value + command.FractionalB.Value);
					}
					catch (XapCommandException ex) {
						Log.Error(TAG, "Error getting digital meter readings (#TOT)", ex);
					}
				}
			}
			return digitalVMs.Distinct();
		}

		/// <summary>
		/// Works out between the immediate values and configuration of the attached logger what AnalogSummaryViewModels need to be created.
		/// </summary>
		/// <param name="ImmedValues">Immediate values reading.</param>
		/// <returns>An Enumeration of AnalogSummaryViewModels that should be displayed.</returns>
		private List<AnalogSummaryViewModel> CreateAnalogVMs(ImmediateValues ImmedValues) {
			List<AnalogSummaryViewModel> analogVMs = new List<AnalogSummaryViewModel>();
			foreach (AnalogueChannelValue AnalogChannel in ImmedValues.AnalogueValues) {
				// Analog channels without a current value are skipped, so they are neither created
				// nor refreshed.
				if (AnalogChannel.ValueExists) {
					AnalogueChannel ac = m_Config.AnalogueChannels.FirstOrDefault(p => p.Index.ChannelNumber == AnalogChannel.ChannelIndex && p.Index.ChannelType == ChannelType.Analogue);
					if (ac != null) {
						AnalogSummaryViewModel itm = null;

						if ((itm = m_DispAnalogValues.FirstOrDefault(p => p.Channel.Index.ChannelNumber == AnalogChannel.ChannelIndex)) == null) {
							TimeInterval[] TimeIntervals = ChannelConfigPage.GetAllLogIntervals();
							itm = new AnalogSummaryViewModel(ac, TimeIntervals, m_Device, m_Config);
							itm.Description = new Valmebex.Data.DataType(ac.Configuration.DataTypeEnum.Value).Description;
							itm.Populate();

						}
						analogVMs.Add(itm);
						itm.Value = AnalogChannel.Value;
						itm.UnitsSelector.SelectedUnits = AnalogChannel.Units;
					}
				}
			}
			return analogVMs;
		}

		/// <summary>
		/// Populates the device from the attached logger.
		/// </summary>
		private void Populate() {
			// PopulateConfig must run first, because it creates m_Config and queries
			// LoggerInformation, which the lines below read.
			PopulateConfig();
			m_Device.QueryCommand(m_Config.Name);
			this.SiteName = m_Config.Name.SiteName.Value;
			this.SerialNumber = m_Config.LoggerInformation.SerialNumber.Value.ToString();
			this.LoggerType = m_Config.LoggerInformation.LoggerType.Value;
			this.Version = "Version: " + m_Config.LoggerInformation.ApplicationVersion.Value.ToString();
		}

		/// <summary>
		/// Clears the Items currently displayed on the screen.
		/// </summary>
		public void Clear() {
			// IsPopulated is reset here so that the next UpdateValues reads the config from the
			// logger again.
			this.IsPopulated = false;
			m_DispAnalogValues.Clear();
			m_DispDigitalValues.Clear();
		}

		#endregion methods
	}
}
