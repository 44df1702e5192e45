/*
 * Talks to a PrimeProbe module over a COM port with plain text commands: a read is the command
 * name followed by "?" and CRLF, and a write is name=value followed by CRLF. Every exchange goes
 * through SendCommand, which locks the module. GetDataFromDevice reads the firmware version first,
 * uses it to pick which settings to read, and fills defaults for the rest; Program writes a
 * PrimeProbeData back on a new thread under matching version checks. A timer polls the module
 * every five seconds, and the module's static DeviceRemoved event is turned into this object's
 * Disconnected event.
 */
namespace Xap.Foundation.Communications
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using Valmebex.Data;
    using Valmebex.Utilities;
    using Xap.Application;
    using static Xap.Application.ViewModels.Mode;
    using static Xap.Application.ViewModels.Output;

    #endregion

    public class PrimeProbeDevice
    {
        private const string TAG = "PrimeProbeDevice";

        /// <summary>
        /// Owned by this instance and also used as the lock object, so a connection probe, a close
        /// and a command exchange never run on the port at the same time.
        /// </summary>
        private PrimeProbeModule m_Device;

        public string DeviceSerial { get; set; }
        /// <summary>
        /// Holds the raw, untrimmed reply of the last GetSerialNumberFromLogger call; nothing else
        /// in this class sets it.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Null until the first CheckDeviceConnectedTimerTrigger call, which creates it.
        /// </summary>
        private System.Timers.Timer m_Timer;

        private const double CONNECTION_CHECK_INTERVAL = 5000;

        /// <summary>
        /// Backing delegate for Disconnected; it is null while nobody is subscribed.
        /// </summary>
        private EventHandler m_Disconnected;

        #region events

        /// <summary>
        ///     Event to notify that the connection has been lost
        /// </summary>
        public event EventHandler Disconnected
        {
            // Delegates are immutable, so subscribing builds a new combined delegate and stores it
            // only if the field still holds the value it was built from. If another thread changed
            // the field meanwhile, the loop retries with the newer value, so no concurrent
            // subscription is lost.
            add
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this.m_Disconnected;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler newHandler = previousHandler + value;
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.m_Disconnected, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
            // Uses the same compare-and-swap loop as add. Removing a handler that was never added
            // leaves the delegate as it was, and removing the last one sets the field to null.
            remove
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this.m_Disconnected;
                do
                {
                    previousHandler = currentHandler;
                    EventHandler newHandler = previousHandler - value;
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.m_Disconnected, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
        }

        #endregion

        /// <summary>
        /// Only wraps the port; monitoring starts when CheckDeviceConnectedTimerTrigger is called.
        /// </summary>
        public PrimeProbeDevice(string comPort)
        {
            m_Device = new PrimeProbeModule(comPort);
        }

        /// <summary>
        /// Starts checking every CONNECTION_CHECK_INTERVAL ms that the module still answers; a module
        /// that does not, or a PrimeProbe removed from the PC, raises Disconnected.
        /// </summary>
        public void CheckDeviceConnectedTimerTrigger()
        {
            // The first call subscribes to DeviceRemoved and creates the timer; later calls only
            // restart the timer, so handlers are never attached twice. After a removal has
            // unsubscribed the handler, a later call restarts polling but does not subscribe to
            // DeviceRemoved again.
            if (m_Timer == null)
            {
                PrimeProbeModule.DeviceRemoved += PrimeProbeModule_DeviceRemoved;
                m_Timer = new System.Timers.Timer(CONNECTION_CHECK_INTERVAL);
                m_Timer.Elapsed += m_Timer_Elapsed;
            }
            m_Timer.Start();
        }

        void PrimeProbeModule_DeviceRemoved(object sender, SerialDeviceEventArgs e)
        {
            // Unsubscribing and stopping the timer before raising the event means one removal
            // raises Disconnected once for this instance and ends polling. m_Timer is set here
            // because the handler is attached in the same step that creates the timer.
            PrimeProbeModule.DeviceRemoved -= PrimeProbeModule_DeviceRemoved;
            m_Timer.Stop();
            if (m_Disconnected != null)
            {
                m_Disconnected(this, EventArgs.Empty);
            }
        }

        void m_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread, and the lock keeps the probe from interleaving with a
            // command exchange. The return value of IsConnected is not used here.
            lock (m_Device)
            {
                m_Device.IsConnected();
            }
        }

        /// <summary>
        /// call this when disconnecting
        /// </summary>
        public void CloseConnection()
        {
            // Takes the same lock so the port is not closed in the middle of an exchange.
            lock (m_Device)
            {
                m_Device.CloseCOM();
            }
        }

        public string GetSerialNumberFromLogger()
        {
            // Enum members format as their names, so this builds "SRNUM?\r\n"; every read below is
            // built the same way.
            string arguments = string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.SRNUM, '?', "\r\n");
            string description = "Read Serial Number";
            // SendCommand returns whatever reply the module gave even when sending failed, so this
            // value is stored without a check.
            this.SerialNumber = SendCommand(arguments, description);

            return this.SerialNumber;
        }

        private double GetPipeDiameterFromDevice()
        {
            // Parsed with the current culture and the default number style, unlike the other
            // numeric reads, which use DeviceCulture. A reply that does not parse gives 0.
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.PDIMV, '?', "\r\n"), "read pipe diameter value");
            double value = 0.0;
            double.TryParse(response, out value);
            return value;

        }

        /// <summary>
        /// Fills the ref arguments only when the reply is a single token with no colon; otherwise
        /// they keep the caller's defaults. For "0-300-2.0-inches" the flow unit comes from code 0,
        /// the maximum frequency is 300, the velocity is 2.0 and the pipe unit is parsed from
        /// "inches". Fewer than four dash fields throw. Because the velocity parse allows only a
        /// decimal point, a signed or unparsable velocity sets Velocity to 0 rather than keeping
        /// the default.
        /// </summary>
        private void GetUnitsFrequencyAndVelocityFromDevice(ref UnitsEnum FlowUnits, 
            ref double Velocity, ref int MaximumFrequency, ref UnitsEnum PipeUnits)
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.RSVDM, '?', "\r\n"), "read imperial units");
            string[] parameters = response.Split(' ');
            if ((parameters.Length == 1) && (!parameters[0].Contains(":")))
            {
                // the reply holds the flow unit, maximum frequency,
                // velocity and pipe unit separated by '-'
                string[] parms = parameters[0].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                FlowUnits = FlowUnit.ConvertToUnitsEnum((FlowUnit.Units)Convert.ToInt32(parms[0]));
                MaximumFrequency = Convert.ToInt32(parms[1]);
                double.TryParse(parms[2], System.Globalization.NumberStyles.AllowDecimalPoint,
                    DeviceCulture.Instance.NumberFormat, out Velocity);
                PipeUnits = (UnitsEnum)Unit.Parse(parms[3].Trim());
            }
        }
 
        /// <summary>
        /// Expects a reply with exactly one colon and takes the integer before it as the output
        /// code. With no colon or more than one, the result is code 0 cast to OutputEnum, and a
        /// non-numeric code throws.
        /// </summary>
        private OutputEnum GetOutput1FromDevice()
        {
            int rawValue = 0;
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.OUT1F, '?', "\r\n"), "read Output function 1.");
            string[] parameters = response.Split(':');
            if (parameters.Length == 2)
            {
                rawValue = Convert.ToInt32(parameters[0].Trim());
            }
            return (OutputEnum)rawValue;
        }

        /// <summary>
        /// Same parsing as GetOutput1FromDevice, applied to the second output.
        /// </summary>
        private OutputEnum GetOutput2FromDevice()
        {
            int rawValue = 0;
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.OUT2F, '?', "\r\n"), "read Output function 2.");
            string[] parameters = response.Split(':');
            if (parameters.Length == 2)
            {
                rawValue = Convert.ToInt32(parameters[0].Trim());
            }
            return (OutputEnum)rawValue;
        }

        private double GetZeroCutOffFromDevice()
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.MFCUT, '?', "\r\n"), "read zero cut off.");
            double value = 0.0;
            // Accepts a sign, a decimal point and an exponent in the device culture; a reply that
            // does not parse gives 0.
            double.TryParse(response, NumberStyles.Float, DeviceCulture.Instance.NumberFormat, out value);
            return value;
        }


        /// <summary>
        /// Passes straight to the module without taking the m_Device lock that SendCommand uses.
        /// </summary>
        public bool WakeUpLogger()
        {
            return m_Device.WakeUpLogger();
        }

        /// <summary>
        /// The reply layout depends on firmware. From 3.40 on it is "value [unit]": "50 ms" gives
        /// "50 ms", and a bare "50" also gives "50 ms" because the unit defaults to ms. Before 3.40
        /// the value follows a colon in the first word, so "a:50 ms" gives "50 ms", and a reply
        /// lacking the colon or the second word throws. Version.Parse throws if the version string
        /// has no minor part.
        /// </summary>
        private string GetPulseDurationFromDevice(string version)
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.CH1PT, '?', "\r\n"), "read pulse duration.");
            string parsed_value = "";
            string parsed_unit_name = "";

            if (Version.Parse(version) >= Version.Parse("3.40"))
            {
                string[] unitsparameters = response.Split(' ');
                parsed_value = unitsparameters[0].Trim();
                parsed_unit_name = "ms";
                if (unitsparameters.Length == 2)
                {
                    parsed_unit_name = unitsparameters[1].Trim();
                }
            }
            else
            {
                string[] unitsparameters = response.Split(' ');
                string[] valueparameters = unitsparameters[0].Trim().Split(':');
                parsed_value = valueparameters[1].Trim();
                parsed_unit_name = unitsparameters[1].Trim();
            }
            return parsed_value + " " + parsed_unit_name;
        }

        private bool GetEnergySavingModeFromDevice()
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.ENSVE, '?', "\r\n"), "read energy save mode");
            string[] parameters = response.Split(':');
            // Only a second field of exactly "OFF" after trimming gives false. Any other text,
            // such as "ON", gives true, and a reply with no colon throws.
            if (parameters[1].Trim() == "OFF")
            {
                return false;
            }
            return true;
        }

        private bool GetEmptyPipeDetectionFromDevice()
        {
            // Parsed the same way as the energy saving mode reply.
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.EPDEN, '?', "\r\n"), "read empty pipe detection");
            string[] parameters = response.Split(':');
            if (parameters[1].Trim() == "OFF")
            {
                return false;
            }
            return true;
        }

        private double GetInsertionFactorFromDevice()
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.CFFKI, '?', "\r\n"), "read insertion factor");
            double ifa = 0.0;
            // A reply that does not parse in the device culture gives 0.
            double.TryParse(response.Trim(), NumberStyles.Float, DeviceCulture.Instance.NumberFormat, out ifa);
            return ifa;
        }

        private double GetProfilingFactorFromDevice()
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.CFFKP, '?', "\r\n"), "read profiling factor");
            double pf = 0.0;
            // Same parsing as the insertion factor.
            double.TryParse(response.Trim(), NumberStyles.Float, DeviceCulture.Instance.NumberFormat, out pf);
            return pf;
        }

        private string GetVersionNumberFromDevice()
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.MODSV, '?', "\r\n"), "read version number.");
            string[] parameters = response.Split(' ');
            // The version is the third space-separated word with its first four characters
            // dropped, so a third word of "xxxx3.40" yields "3.40". Fewer than three words, or a
            // shorter third word, throws. This string drives every Version.Parse check in the
            // class.
            string version = parameters[2].Substring(4);

            return version;
        }

        private int GetSkipThreshold()
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.MFSKT, '?', "\r\n"), "read skip threshold.");
            // Unlike the numeric reads that use TryParse, a reply that is not a plain integer
            // throws here.
            return Convert.ToInt32(response.Trim());
        }

        private double GetTimeConstant()
        {
            string response = SendCommand(string.Format("{0}{1}{2}",
                 PrimeProbeCommands.Commands.MFTCV, '?', "\r\n"), "read time constant.");
            double tc = 0.0;
            // A reply that does not parse gives 0.
            double.TryParse(response.Trim(), NumberStyles.Float, DeviceCulture.Instance.NumberFormat, out tc);
            return tc;
        }

        private ModeEnum GetMode()
        {
            string response = SendCommand(string.Format("{0}{1}{2}", PrimeProbeCommands.Commands.MPROF, '?', "\r\n"), "read measure profile."); 
            string[] parameters = response.Split(':');
            // The mode is the integer before the first colon; a non-numeric prefix throws.
            ModeEnum mode = (ModeEnum)Convert.ToInt32(parameters[0]);
            return mode;
        }

        #region Device I/O Handling

        private void SetPipeDiameterToDevice(double diameter)
        {
            // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so 100.6
            // is sent as "PDIMV=101\r\n" and 2.5 as "PDIMV=2\r\n".
            string command = string.Format(DeviceCulture.Instance.NumberFormat, "{0}={1}{2}",
                PrimeProbeCommands.Commands.PDIMV, Convert.ToInt32(diameter), "\r\n");
            SendCommand(command, "Setting pipe diameter value");
        }

        private void SetScratchPadToDevice(string arguments)
        {
            // Sends the text built in LoggerProgram as is: flow unit code, maximum frequency,
            // velocity and pipe unit abbreviation joined by dashes.
            string command = string.Format("{0}={1}{2}", PrimeProbeCommands.Commands.RSVDM, arguments, "\r\n");
            SendCommand(command, "Setting imperial units value");
        }

        private void SetOutput1ToDevice(int value)
        {
            // Sends the OutputEnum as its integer value, the same code the read side parses before
            // the colon.
            string command = string.Format("{0}={1}{2}", PrimeProbeCommands.Commands.OUT1F, value, "\r\n");
            SendCommand(command, "Setting output 1 value");
        }

        private void SetOutput2ToDevice(int value)
        {
            string command = string.Format("{0}={1}{2}", PrimeProbeCommands.Commands.OUT2F, value, "\r\n");
            SendCommand(command, "Setting output 2 value");
        }

        private void SetZeroCutOffValue(double CutOffValue)
        {
            // Uses two decimals in the device culture, so 1.5 is sent as 1.50 with that culture's
            // decimal separator.
            string command = string.Format(DeviceCulture.Instance.NumberFormat,
                "{0}={1:F2}{2}", PrimeProbeCommands.Commands.MFCUT, CutOffValue, "\r\n");
            SendCommand(command, "Setting zero cut off");
        }

        private void SetEnergySavingMode(bool bEnergyMode)
        {
            // Convert.ToInt32 turns the flag into 1 or 0, e.g. "ENSVE=1\r\n" when enabled.
            string command = string.Format(DeviceCulture.Instance.NumberFormat, "{0}={1}{2}",
                PrimeProbeCommands.Commands.ENSVE, Convert.ToInt32(bEnergyMode), "\r\n");
            SendCommand(command, "setting energy saving mode");
        }

        private void SetEmptyPipeDetection(bool bEnable)
        {
            // Written as 1 or 0, like the energy saving mode.
            string command = string.Format(DeviceCulture.Instance.NumberFormat, "{0}={1}{2}",
                PrimeProbeCommands.Commands.EPDEN, Convert.ToInt32(bEnable), "\r\n");
            SendCommand(command, "setting empty pipe detection");
        }

        private void SetProfilingFactor(double profilingFactor)
        {
            // Sent with four decimals in the device culture.
            string command = string.Format(DeviceCulture.Instance.NumberFormat, 
                "{0}={1:F4}{2}", PrimeProbeCommands.Commands.CFFKP, profilingFactor, "\r\n");
            SendCommand(command, "Setting profiling factor");
        }

        private void SetInsertionFactor(double InsertionFactor)
        {
            string command = string.Format(DeviceCulture.Instance.NumberFormat, "{0}={1:F4}{2}", 
                PrimeProbeCommands.Commands.CFFKI, InsertionFactor, "\r\n");
            SendCommand(command, "Setting insertion factor");
        }

        private void SetSkipThreshold(int SkipThreshold)
        {
            // One line carries two assignments: for 20 the text is "ACODE=3,MFSKT=20\r\n", with
            // the ACODE part placed before the skip threshold.
            string command = string.Format(DeviceCulture.Instance.NumberFormat,
                "{0},{1}={2}{3}", "ACODE=3", PrimeProbeCommands.Commands.MFSKT, SkipThreshold, "\r\n");
            SendCommand(command, "Setting skip threshold");
        }

        private void SetTimeConstant(double TimeConstant)
        {
            // Two decimals, like the zero cut-off.
            String command = String.Format(DeviceCulture.Instance.NumberFormat, "{0}={1:F2}{2}",
                PrimeProbeCommands.Commands.MFTCV, TimeConstant, "\r\n");
            SendCommand(command, "Setting time constant");
        }

        private void SetMode(ModeEnum mode)
        {
            // The mode goes out as its integer value, matching what GetMode reads back.
            string command = String.Format(DeviceCulture.Instance.NumberFormat,
                "{0}={1}{2}", PrimeProbeCommands.Commands.MPROF, Convert.ToInt32(mode), "\r\n");
            SendCommand(command, "setting measure profile");
        }

        private void ResetTotalisers()
        {
            // Each totaliser is reset by its own "=1" command, in the order VTTPR, VTPPR, VTTNR,
            // VTPNR. A failed send is only logged, so the later resets are still sent.
            string command = String.Format(DeviceCulture.Instance.NumberFormat,
                    "{0}={1}{2}", PrimeProbeCommands.Commands.VTTPR, 1, "\r\n");
            SendCommand(command, "setting total position reset");

            command = String.Format(DeviceCulture.Instance.NumberFormat,
                "{0}={1}{2}", PrimeProbeCommands.Commands.VTPPR, 1, "\r\n");
            SendCommand(command, "setting partial position flow reset");

            command = String.Format(DeviceCulture.Instance.NumberFormat,
                "{0}={1}{2}", PrimeProbeCommands.Commands.VTTNR, 1, "\r\n");
            SendCommand(command, "setting total negative flow reset");

            command = String.Format(DeviceCulture.Instance.NumberFormat,
                "{0}={1}{2}", PrimeProbeCommands.Commands.VTPNR, 1, "\r\n");
            SendCommand(command, "setting partial negativeflow reset");
            
        }


        #endregion

        private string SendCommand(string command, string description)
        {
            string response = "";
            lock (m_Device)
            {
                // The lock covers one request and its reply. On failure the description is logged
                // and the reply is still returned, so callers cannot tell a failed exchange from a
                // real answer and parse it either way.
                if (!m_Device.SendCommand(command, out response))
                {
                    Log.Error(TAG, "Failed to send command to logger: " + description);
                }
            }

            return response;
        }

        public PrimeProbeData GetDataFromDevice()
        {
            // The version is read first because the checks below decide which settings this
            // firmware has.
            string version = GetVersionNumberFromDevice();
            double pipeDiameter = GetPipeDiameterFromDevice();

            // These defaults are kept when the firmware is older than 3.40, or when the
            // scratch-pad reply is not a single dash-separated token.
            UnitsEnum flowUnits = UnitsEnum.GallonsUnitedStatesPerMinute;
            int MaximumFrequency = 32;
            double Velocity = 2.0;
            UnitsEnum pipeUnits = UnitsEnum.Inches;

            OutputEnum output1Function = GetOutput1FromDevice();
            OutputEnum output2Function = GetOutput2FromDevice();
            double zeroCutOff = GetZeroCutOffFromDevice();
            string pulseDuration = GetPulseDurationFromDevice(version);
            ModeEnum mode = ModeEnum.MaximumLife;
         
            bool energySavingMode = false;
            // Version compares each dotted part as an integer, so "3.4" is below both "3.31" and
            // "3.40". A version of "3.35" is above 3.31 and below 3.40: it reads energy saving,
            // empty pipe detection, skip threshold, time constant and both factors, while units
            // and mode keep their defaults.
            if (Version.Parse(version) > Version.Parse("3.31"))
            {
                energySavingMode = GetEnergySavingModeFromDevice();
            }

            bool emptyPipeDetection = false;
            if (Version.Parse(version) > Version.Parse("3.31"))
            {
                emptyPipeDetection = GetEmptyPipeDetectionFromDevice();
            }

            double insertionFactor = 0;
            double profilingFactor = 0;
            int skipThreshold = 0;
            double timeConstant = 0;

            // From 3.40 on, units and mode are read instead, and skip threshold and time constant
            // stay 0.
            if (Version.Parse(version) < Version.Parse("3.40"))
            {
                skipThreshold = GetSkipThreshold();
                timeConstant = GetTimeConstant();
            }
            else
            {
                GetUnitsFrequencyAndVelocityFromDevice(ref flowUnits, ref Velocity, ref MaximumFrequency, ref pipeUnits);
                mode = GetMode();
            }

            // At 3.1 or below both factors stay 0; "3.2" and "3.10" are above, since 2 and 10
            // exceed 1.
            if (Version.Parse(version) > Version.Parse("3.1"))
            {
                profilingFactor = GetProfilingFactorFromDevice();
                insertionFactor = GetInsertionFactorFromDevice();
            }

            PrimeProbeData data = new PrimeProbeData(version, pipeDiameter, flowUnits,
                MaximumFrequency, Velocity, pipeUnits, output1Function,
                output2Function, pulseDuration, zeroCutOff, energySavingMode,
                emptyPipeDetection, insertionFactor, profilingFactor,
                skipThreshold, timeConstant, mode, false);

            return data;
        }


        public void Program(PrimeProbeData data)
        {
            // The writes happen on this new non-background thread, so Program returns at once and
            // the toast is posted before programming finishes. No result or failure is reported
            // back to the caller.
            Thread loggerThread = new Thread(LoggerProgram);
            loggerThread.Name = "Program Logger Thread";
            loggerThread.Start(data);

            Toast toast = new Toast(Toast.SHORT);
            toast.DisplayName = "Programming Device...";
            Valmebex.MVVM.Messaging.Mediator.PostMessage(MessageKeys.ShowToast, toast);
        }

        private void LoggerProgram(object data)
        {
            // Any argument that is not a PrimeProbeData is ignored.
            if (data is PrimeProbeData)
            {
                // Writes run one at a time through SendCommand in a fixed order: diameter, both
                // outputs, cut-off, the version-gated settings, and totaliser resets last. The
                // scratch-pad text is built for every version but sent only from 3.40 on, with the
                // velocity formatted to three decimals.
                PrimeProbeData programData = (PrimeProbeData)data;

                // V. Next Write pipe diameter value
                SetPipeDiameterToDevice(programData.PipeDiameter);

                // DN. Next write imperial units
                // e.g. 0-300-2.0-inches
                string arguments = string.Format("{0}-{1}-{2}-{3}",
                    (int)FlowUnit.ConvertToFlowUnits(programData.FlowUnits),
                    programData.MaximumFrequency, programData.Velocity.ToString("F3", DeviceCulture.Instance.NumberFormat),
                    Unit.GetAbbreviation(programData.PipeUnits));

                // 9C. Next write output 1 value. programData.Output1Function
                SetOutput1ToDevice((int)programData.Output1Function);

                // AA. Next write output 2 value. programData.Output2Function
                SetOutput2ToDevice((int)programData.Output2Function);

                // FUM. Next write cut off value. programData.ZeroCutOff
                SetZeroCutOffValue(programData.ZeroCutOff);

                // ENSVE=0. Next write the energy saving mode 
                if (Version.Parse(programData.VersionNumber) > Version.Parse("3.2"))
                {
                    // Energy saving is written above 3.2, while GetDataFromDevice reads it only
                    // above 3.31.
                    SetEnergySavingMode(programData.EnergySavingMode);
                }

                // Only svr later than 3.31
                // EPDEN=0
                if (Version.Parse(programData.VersionNumber) > Version.Parse("3.31"))
                {
                    // Empty pipe detection is written and read only above 3.31.
                    SetEmptyPipeDetection(programData.EmptyPipeDetection);
                }

                // Uses the same 3.1 gate as the read side, writing the insertion factor before the
                // profiling factor.
                if (Version.Parse(programData.VersionNumber) > Version.Parse("3.1"))
                {
                    // CFFKI. Next write the insertion factor
                    SetInsertionFactor(programData.InsertionFactor);

                    // CFFKP. Next write the profiling factor 
                    SetProfilingFactor(programData.ProfilingFactor);
                }

                // if version is below 3.40 then send skip threshold and time constant
                if (Version.Parse(programData.VersionNumber) < Version.Parse("3.40"))
                {
                    // MFSKT. Next write skip threshold. programData.SkipThreshold
                    SetSkipThreshold(programData.SkipThreshold);

                    // MFTCV. Next write time constant. programData.TimeConstant
                    SetTimeConstant(programData.TimeConstant);
                }
                else
                {
                    // MPROF. Next write the mode
                    SetMode(programData.Mode);
                    // RSVDM. Write the scratch pad used to store imperial flow unit, frequency and velocity
                    SetScratchPadToDevice(arguments);
                }

                // thread is done, if the reset totaliser boolean is set then do it
                if (programData.ResetTotalisers)
                {
                    // Runs only when the data asks for it, after every setting has been written.
                    ResetTotalisers();
                }
            }
        }
    }

}
