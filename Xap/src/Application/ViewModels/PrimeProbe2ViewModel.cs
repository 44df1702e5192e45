/*
 * Holds the editable settings of one Prime Probe 2 for binding, loads them from a PrimeProbeData
 * read from the device, and packs them back into a PrimeProbeData for the program command.
 * PopulateValues has to run before GetCurrentPrimeProbeData, since packing reads the firmware
 * version it sets. Velocity, flow, cut-off and pipe diameter each keep a display value in the
 * chosen selector units plus a fixed-unit copy, and unit-change handlers rebuild the display from
 * the copy. Editing velocity or diameter recomputes flow while IsVelocity is set, and editing
 * diameter or insertion point recomputes the profiling factors through ProfilingMaths when
 * Automatic is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Valmebex.Data;
using Valmebex.MVVM;
using Xap.Foundation;
using Xap.Foundation.Communications;
using System;
using Xap.Properties;


namespace Xap.Application.ViewModels
{
    public class PrimeProbe2ViewModel : ViewModel
    {
        const string TAG = "PrimeProbe2ViewModel";
        /// <summary>
        /// Firmware version parsed in PopulateValues; it is null until then, which makes every
        /// IsVersion check false and IsVersion3_4OrLesser true.
        /// </summary>
        private Version m_Version;

        /// <summary>
        /// Holds the value in PipeDiameterUnitsSelector units. The setter refreshes the millimetre
        /// copy first, because flow and the profiling factors are both computed from that copy.
        /// </summary>
        public double PipeDiameter
        {
            get { return m_pipeDiameter; }
            set
            {
                m_pipeDiameter = value;
                // Anything other than inches is treated as millimetres, which holds because the
                // pipe filter admits only those two units.
                if (m_PipeUnitsSelector.SelectedUnits == UnitsEnum.EnglishInches)                
                    m_pipeDiameterInMilliMeters = Unit.ConvertUnits(m_pipeDiameter, UnitsEnum.EnglishInches, UnitsEnum.Millimetre);                
                else
                    m_pipeDiameterInMilliMeters = m_pipeDiameter;

                // Update the velocity whenever the pipe diameter is changed
                if (m_IsVelocity)
                    ConvertVelocityToFlow();
                // Runs after the millimetre copy is updated, as ProfilingMaths is given the
                // diameter in millimetres.
                UpdateInsertionAndProfileFactors();

                OnPropertyChanged<double>(() => this.PipeDiameter);
            }
        }

        public UnitsViewModel PipeDiameterUnitsSelector
        {
            get { return m_PipeUnitsSelector; }
            set
            {
                m_PipeUnitsSelector = value;
                OnPropertyChanged<UnitsViewModel>(() => this.PipeDiameterUnitsSelector);
            }
        }

        public List<InsertionPoint> InsertionPoints
        {
            get { return m_InsertionPoints; }
            set
            {
                m_InsertionPoints = value;
                OnPropertyChanged<List<InsertionPoint>>(() => this.InsertionPoints);
            }
        }

        /// <summary>
        /// Setting this property recomputes the factors when Automatic is on; the constructor and
        /// PopulateValues write m_SelectedInsertionPoint directly, which skips both the recompute
        /// and the change notification.
        /// </summary>
        public InsertionPoint SelectedInsertionPoint
        {
            get { return m_SelectedInsertionPoint; }
            set
            {
                m_SelectedInsertionPoint = value;
                
                UpdateInsertionAndProfileFactors();

                OnPropertyChanged<InsertionPoint>(() => this.SelectedInsertionPoint);
            }
        }

        public List<Mode> Modes
        {
            get { return m_Modes; }
            set
            {
                m_Modes = value;
                OnPropertyChanged<List<Mode>>(() => this.Modes);
            }
        }

        public Mode SelectedMode
        {
            get { return m_SelectedMode; }
            set
            {
                m_SelectedMode = value;
                OnPropertyChanged<Mode>(() => this.SelectedMode);
            }
        }



        /// <summary>
        /// Starts true from the field initializer; while it is set, Velocity and PipeDiameter
        /// changes push a recomputed Flow. Its setter leaves IsFlow alone, so the two flags are not
        /// kept opposite here.
        /// </summary>
        public bool IsVelocity
        {
            get { return m_IsVelocity; }
            set
            {
                m_IsVelocity = value;
                OnPropertyChanged<bool>(() => this.IsVelocity);
            }
        }

        public bool IsFlow
        {
            get { return m_IsFlow; }
            set
            {
                m_IsFlow = value;
                OnPropertyChanged<bool>(() => this.IsFlow);
            }
        }
        
        public UnitsViewModel VelocityUnitsSelector
        {
            get { return m_VelocityUnitsSelector; }
            set
            {
                m_VelocityUnitsSelector = value;
                OnPropertyChanged<UnitsViewModel>(() => this.VelocityUnitsSelector);
            }
        }

        public UnitsViewModel FlowUnitsSelector
        {
            get { return m_FlowUnitsSelector; }
            set
            {
                m_FlowUnitsSelector = value;
                OnPropertyChanged<UnitsViewModel>(() => this.FlowUnitsSelector);
            }
        }
        
        public double Velocity
        {
            get { return m_Velocity; }
            set
            {
                m_Velocity = value;
                // The velocity is entered in the selected units; the m/s copy is what is sent.
                m_VelocityInMetresPerSec = Unit.ConvertUnits(m_Velocity, m_VelocityUnitsSelector.SelectedUnits, UnitsEnum.MetresPerSecond);
                // With IsVelocity clear, Flow keeps its last value even though the m/s copy has
                // changed.
                if (m_IsVelocity)
                    ConvertVelocityToFlow();
                OnPropertyChanged<double>(() => this.Velocity);
            }
        }
        /// <summary>
        /// Display only: the setter stores the value but updates neither m_FlowInLitresPerSec nor
        /// velocity, so a flow typed in isn't converted back and is replaced the next time flow is
        /// recomputed.
        /// </summary>
        public double Flow
        {
            get { return m_Flow; }
            set
            {
                m_Flow = value;
                OnPropertyChanged<double>(() => this.Flow);
            }
        }

        public List<Output> Output1
        {
            get { return m_Output1; }
            set
            {
                m_Output1 = value;
                OnPropertyChanged<List<Output>>(() => this.Output1);
            }
        }
        public List<Output> Output2
        {
            get { return m_Output2; }
            set
            {
                m_Output2 = value;
                OnPropertyChanged<List<Output>>(() => this.Output2);
            }
        }

        public Output SelectedOutput1
        {
            get { return m_SelectedOutput1; }
            set
            {
                m_SelectedOutput1 = value;
                OnPropertyChanged<Output>(() => this.SelectedOutput1);
            }
        }
        public Output SelectedOutput2
        {
            get { return m_SelectedOutput2; }
            set
            {
                m_SelectedOutput2 = value;
                OnPropertyChanged<Output>(() => this.SelectedOutput2);
            }
        }
        
        /// <summary>
        /// Holds the value in CutOffUnitsSelector units. The setter leaves
        /// m_ZeroCutOffInMillimetresPerSec untouched, so a unit switch converts from the value last
        /// loaded by PopulateValues, not from an edited one.
        /// </summary>
        public double ZeroCutOff
        {
            get { return m_ZeroCutOff; }
            set
            {
                m_ZeroCutOff = value;
                OnPropertyChanged<double>(() => this.ZeroCutOff);
            }
        }

        public UnitsViewModel CutOffUnitsSelector
        {
            get { return m_CutOffUnitsSelector; }
            set
            {
                m_CutOffUnitsSelector = value;
                OnPropertyChanged<UnitsViewModel>(() => this.CutOffUnitsSelector);
            }
        }

        public List<PulseDuration> PulseDurationEntries
        {
            get { return m_PulseDurationEntries; }
            set
            {
                m_PulseDurationEntries = value;
                OnPropertyChanged<List<PulseDuration>>(() => this.PulseDurationEntries);
            }
        }
        public PulseDuration SelectedPulseDuration
        {
            get { return m_SelectedPulseDuration; }
            set
            {
                m_SelectedPulseDuration = value;
                OnPropertyChanged<PulseDuration>(() => this.SelectedPulseDuration);
            }
        }
        /// <summary>
        /// Used only when the selected OutputFrequency has a Frequency of 0;
        /// GetCurrentPrimeProbeData casts it to int, so 12.7 is sent as 12.
        /// </summary>
        public double MaximumOutputFrequecy
        {
            get { return m_MaxOutputFrequency; }
            set
            {
                m_MaxOutputFrequency = value;
                OnPropertyChanged<double>(() => this.MaximumOutputFrequecy);
            }
        }
        public List<OutputFrequency> OutputFrequencyList
        {
            get { return m_OutputFrequencyList; }
            set
            {
                m_OutputFrequencyList = value;
                OnPropertyChanged<List<OutputFrequency>>(() => this.OutputFrequencyList);
            }
        }
        public bool MaxFreqEnabled
        {
            get { return m_MaxFreqEnabled; }
            set
            {
                m_MaxFreqEnabled = value;
                OnPropertyChanged<bool>(() => this.MaxFreqEnabled);
            }
        }
        public OutputFrequency SelectedOutputFrequency
        {
            get { return m_SelectedOutputFrequency; }
            set
            {
                m_SelectedOutputFrequency = value;
                // A Frequency of 0 marks the entry whose rate comes from MaximumOutputFrequecy, so
                // MaxFreqEnabled is true only for that entry. A null value throws on this line,
                // which is why PopulateValues falls back to the last list entry.
                if (m_SelectedOutputFrequency.Frequency == 0)
                    MaxFreqEnabled = true;
                else
                    MaxFreqEnabled = false;
                
                OnPropertyChanged<OutputFrequency>(() => this.SelectedOutputFrequency);
            }
        }
        
        /// <summary>
        /// PopulateValues clears this on every load, so it is true only if it was set after the
        /// last load.
        /// </summary>
        public bool ResetTotalisers
        {
            get { return m_ResetTotalisers; }
            set
            {
                m_ResetTotalisers = value;
                OnPropertyChanged<bool>(() => this.ResetTotalisers);
            }
        }
        
        public bool EmptyPipeDetection
        {
            get { return m_EmptyPipeDetection; }
            set
            {
                m_EmptyPipeDetection = value;
                OnPropertyChanged<bool>(() => this.EmptyPipeDetection);
            }
        }

        public bool EnergySaveMode
        {
            get { return m_EnergySaveMode; }
            set
            {
                m_EnergySaveMode = value;
                OnPropertyChanged<bool>(() => this.EnergySaveMode);
            }
        }

        /// <summary>
        /// Gates UpdateInsertionAndProfileFactors. Setting it recomputes nothing by itself, so the
        /// factors change only at the next diameter or insertion point change.
        /// </summary>
        public bool Automatic
        {
            get { return m_Automatic; }
            set
            {
                m_Automatic = value;
                OnPropertyChanged<bool>(() => this.Automatic);
            }
        }
        public bool ChangeFromDefault
        {
            get { return m_ChangeFromDefault; }
            set
            {
                m_ChangeFromDefault = value;
                OnPropertyChanged<bool>(() => this.ChangeFromDefault);
            }
        }

        /// <summary>
        /// Overwritten by UpdateInsertionAndProfileFactors when Automatic is on; otherwise it keeps
        /// the loaded or bound value, and the same holds for ProfileFactor.
        /// </summary>
        public double InsertionFactor
        {
            get { return m_InsertionFactor; }
            set
            {
                m_InsertionFactor = value;
                OnPropertyChanged<double>(() => this.InsertionFactor);
            }
        }
        public double ProfileFactor
        {
            get { return m_ProfileFactor; }
            set
            {
                m_ProfileFactor = value;
                OnPropertyChanged<double>(() => this.ProfileFactor);
            }

        }
        public int SkipThreshold
        {
            get { return m_SkipThreshold; }
            set
            {
                m_SkipThreshold = value;
                OnPropertyChanged<int>(() => this.SkipThreshold);
            }
        }
        public double TimeConstant
        {

            get { return m_TimeConstant; }
            set
            {
                m_TimeConstant = value;
                OnPropertyChanged<double>(() => this.TimeConstant);
            }
        }
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            set
            {
                m_SerialNumber = value;
                OnPropertyChanged<string>(() => this.SerialNumber);
            }
        }


        /// <summary>
        /// System.Version compares major, then minor, as integers, so "3.10" has minor 10. Firmware
        /// 3.9 therefore counts as below 3.10, and 3.5 as below 3.40. All these checks return false
        /// while m_Version is null.
        /// </summary>
        public bool IsVersion3_10orGreater
        {
            get { return m_Version != null && m_Version >= new Version("3.10"); }
        }
        public bool IsVersion3_20orGreater
        {
            get { return m_Version != null && m_Version >= new Version("3.20"); }
        }
        public bool IsVersion3_31orGreater
        {
            get { return m_Version != null && m_Version >= new Version("3.31"); }
        }
        public bool IsVersion3_40orGreater
        {
            get { return m_Version != null && m_Version >= new Version("3.40"); }
        }

        /// <summary>
        /// True below 3.40 and when the version is unknown; GetCurrentPrimeProbeData then sends the
        /// diameter in millimetres.
        /// </summary>
        public bool IsVersion3_4OrLesser
        {
            get { return !IsVersion3_40orGreater; }
        }

        public RelayCommand ProgramProbe2Command
        {
            get { return m_ProgramProbe2Command; }
            set
            {
                m_ProgramProbe2Command = value;
                OnPropertyChanged<RelayCommand>(() => this.ProgramProbe2Command);
            }
        }

        /// <summary>
        /// Builds the fixed choice lists and the unit selectors; device values arrive later through
        /// PopulateValues. Selections are written to fields, not properties, so no setter side
        /// effects or change notifications run during construction.
        /// </summary>
        public PrimeProbe2ViewModel(PrimeProbeDevice device, SynchronizationContext context)
        {
            SerialNumber = device.SerialNumber;

            m_device = device;

            // Populate the units to be used
            // Velocity Units
            VelocityUnitsSelector = new UnitsViewModel();
            // The handler below limits velocity units to m/s and ft/s; the flow selector
            // subscribes to no filter.
            VelocityUnitsSelector.FilterUnits += new EventHandler<FilterEventArgs<UnitsEnum>>(VelocityUnitsSelector_FilterUnits);
            VelocityUnitsSelector.SelectedUnitChanged += new EventHandler(VelocityUnitsSelector_SelectedUnitChanged);
            FlowUnitsSelector = new UnitsViewModel();
            FlowUnitsSelector.SelectedUnitChanged += new EventHandler(FlowUnitsSelector_SelectedUnitChanged);
            
            // There are several insertion points 
            // for profiling on the flow sensor
            // centre line, one-eighth, seven-eighths
            InsertionPoints = new List<InsertionPoint>();
            InsertionPoints.Add(new InsertionPoint(InsertionPoint.InsertionEnum.CenterLine));
            InsertionPoints.Add(new InsertionPoint(InsertionPoint.InsertionEnum.OneEigth));
            InsertionPoints.Add(new InsertionPoint(InsertionPoint.InsertionEnum.SevenEights));            
            // CenterLine, the first entry, is the initial insertion point.
            m_SelectedInsertionPoint = InsertionPoints.FirstOrDefault();


            // Set the modes of the PrimeProbe 2
            // continuous, smart, average, max life
            Modes = new List<Mode>();
            Modes.Add(new Mode(Mode.ModeEnum.ContinousPower));
            Modes.Add(new Mode(Mode.ModeEnum.Smart));
            Modes.Add(new Mode(Mode.ModeEnum.Average));
            Modes.Add(new Mode(Mode.ModeEnum.MaximumLife));
            m_SelectedMode = Modes.FirstOrDefault();

            // Populate the output functions available
            Output[] outputFunctions = new Output[] {
                 new Output(Output.OutputEnum.Off), 
                 new Output(Output.OutputEnum.ChannelPulse_Fwd),
                 new Output(Output.OutputEnum.ChannelPulse_Reverse),
                 new Output(Output.OutputEnum.ChannelPulse_fwdRev),
                 new Output(Output.OutputEnum.Sign)
             };

            // Both lists copy references from one array, so Output1 and Output2 hold the same
            // Output instances, and an object found in either list also belongs to the other.
            Output1 = new List<Output>(outputFunctions);
            Output2 = new List<Output>(outputFunctions);
            m_SelectedOutput1 = Output1.FirstOrDefault();
            m_SelectedOutput2 = Output2.FirstOrDefault();

            // Populate the pulse durations
            PulseDurationEntries = new List<PulseDuration>();
            // Durations run from 16 to 2000 ms; PopulateValues picks an entry by matching its
            // Duration to the whole number parsed from the device string.
            PulseDurationEntries.Add(new PulseDuration(0, 16, "ms"));
            PulseDurationEntries.Add(new PulseDuration(1, 31, "ms"));
            PulseDurationEntries.Add(new PulseDuration(2, 63, "ms"));
            PulseDurationEntries.Add(new PulseDuration(3, 125, "ms"));
            PulseDurationEntries.Add(new PulseDuration(4, 250, "ms"));
            PulseDurationEntries.Add(new PulseDuration(5, 500, "ms"));
            PulseDurationEntries.Add(new PulseDuration(6, 1000, "ms"));
            PulseDurationEntries.Add(new PulseDuration(7, 2000, "ms"));           
            m_SelectedPulseDuration = PulseDurationEntries.FirstOrDefault();

            // Populate the output options
            OutputFrequencyList = new List<OutputFrequency>();
            OutputFrequencyList.Add(new OutputFrequency(OutputFrequency.FrequencyLoggerEnum.PrimeLog32));
            OutputFrequencyList.Add(new OutputFrequency(OutputFrequency.FrequencyLoggerEnum.XiLog10));
            OutputFrequencyList.Add(new OutputFrequency(OutputFrequency.FrequencyLoggerEnum.CustomOutput));
            // Written to the field, so MaxFreqEnabled stays false until PopulateValues sets
            // SelectedOutputFrequency through the property.
            m_SelectedOutputFrequency = OutputFrequencyList.FirstOrDefault();


            // Populate the units for ZeroCutOff
            CutOffUnitsSelector = new UnitsViewModel();
            CutOffUnitsSelector.FilterUnits += new EventHandler<FilterEventArgs<UnitsEnum>>(CutOffUnitsSelector_FilterUnits);
            CutOffUnitsSelector.SelectedUnitChanged += new EventHandler(CutOffUnitsSelector_SelectedUnitChanged);
            // Cut-off starts in mm/s, the unit of the stored m_ZeroCutOffInMillimetresPerSec copy.
            CutOffUnitsSelector.SelectedUnits = UnitsEnum.MillimetresPerSecond;

            // Populate the pipe diameter units
            m_PipeUnitsSelector = new UnitsViewModel();
            m_PipeUnitsSelector.FilterUnits += new EventHandler<FilterEventArgs<UnitsEnum>>(m_PipeUnitsSelector_FilterUnits);
            m_PipeUnitsSelector.SelectedUnitChanged += new EventHandler(m_PipeUnitsSelector_SelectedUnitChanged);
            
            // Set the program button to correlate to the command
            ProgramProbe2Command = new RelayCommand((p) => { ProgramPrimeProbe2(); });
        }

        /// <summary>
        /// Converts from the stored mm/s value rather than the current display, so repeated unit
        /// switches don't compound conversions.
        /// </summary>
        void CutOffUnitsSelector_SelectedUnitChanged(object sender, System.EventArgs e)
        {
            var senderObject = (UnitsViewModel)sender;
            ZeroCutOff = Unit.ConvertUnits(m_ZeroCutOffInMillimetresPerSec, UnitsEnum.MillimetresPerSecond, senderObject.SelectedUnits);
        }

        /// <summary>
        /// Goes through the PipeDiameter setter, which reconverts to millimetres, recomputes flow
        /// when IsVelocity is set and recomputes the factors when Automatic is on.
        /// </summary>
        void m_PipeUnitsSelector_SelectedUnitChanged(object sender, System.EventArgs e)
        {
            var senderObject = (UnitsViewModel)sender;
            PipeDiameter = Unit.ConvertUnits(m_pipeDiameterInMilliMeters, UnitsEnum.Millimetre, senderObject.SelectedUnits);
        }

        void CutOffUnitsSelector_FilterUnits(object sender, FilterEventArgs<UnitsEnum> e)
        {
            if (e.Item == UnitsEnum.MillimetresPerSecond || e.Item == UnitsEnum.InchesPerSecond)
                e.Accepted = true;
            else
                e.Accepted = false;
        }

        /// <summary>
        /// Rebuilds the display flow from the L/s copy that ConvertVelocityToFlow maintains.
        /// </summary>
        void FlowUnitsSelector_SelectedUnitChanged(object sender, System.EventArgs e)
        {
            var senderObject = (UnitsViewModel)sender;
            Flow = Unit.ConvertUnits(m_FlowInLitresPerSec, UnitsEnum.LitresPerSecond, senderObject.SelectedUnits);

        }

        void VelocityUnitsSelector_SelectedUnitChanged(object sender, System.EventArgs e)
        {
            var senderObject = (UnitsViewModel)sender;
            // Only the display changes; the m/s value, and so the flow, stay as they are.
            m_Velocity = Unit.ConvertUnits(m_VelocityInMetresPerSec, UnitsEnum.MetresPerSecond, senderObject.SelectedUnits);
            OnPropertyChanged<double>(() => this.Velocity);
        }
        
        void VelocityUnitsSelector_FilterUnits(object sender, FilterEventArgs<UnitsEnum> e)
        {
            if (e.Item == UnitsEnum.MetresPerSecond || e.Item == UnitsEnum.FeetPerSecond)
                e.Accepted = true;
            else
                e.Accepted = false;
        }
        
        void m_PipeUnitsSelector_FilterUnits(object sender, FilterEventArgs<UnitsEnum> e)
        {
            if (e.Item == UnitsEnum.Millimetre || e.Item == UnitsEnum.EnglishInches)
                e.Accepted = true;
            else
                e.Accepted = false;
        }

        /// <summary>
        /// Needs PopulateValues to have run first, because packing calls m_Version.ToString().
        /// </summary>
        void ProgramPrimeProbe2()
        {
            PrimeProbeData data;
            GetCurrentPrimeProbeData(out data);
            m_device.Program(data);            
        }

        public void GetCurrentPrimeProbeData(out PrimeProbeData data)
        {
            // Check the firmware version
            double effectivePipeDiameter = m_pipeDiameter;
            // From 3.40 the diameter is sent in the user's pipe units, with PipeUnits sent
            // alongside; below 3.40, or with no version, it is sent in millimetres.
            if (IsVersion3_4OrLesser)
                // Use the diameter in mm
                effectivePipeDiameter = m_pipeDiameterInMilliMeters;


            // Velocity is always sent in m/s, while cut-off is sent as the display value
            // m_ZeroCutOff. When the selected frequency entry has a Frequency of 0, the typed
            // maximum is sent, truncated by the int cast; otherwise the entry's own frequency is
            // sent.
            data = new PrimeProbeData(m_Version.ToString(),
                            effectivePipeDiameter,
                            m_FlowUnitsSelector.SelectedUnits,
                            m_SelectedOutputFrequency.Frequency == 0 ? (int)m_MaxOutputFrequency : m_SelectedOutputFrequency.Frequency,
                            m_VelocityInMetresPerSec,
                            m_PipeUnitsSelector.SelectedUnits,
                            m_SelectedOutput1.OutputFunction,
                            m_SelectedOutput2.OutputFunction,
                            m_SelectedPulseDuration.ToString(),
                            m_ZeroCutOff,
                            m_EnergySaveMode,
                            m_EmptyPipeDetection,
                            m_InsertionFactor,
                            m_ProfileFactor,
                            m_SkipThreshold,
                            m_TimeConstant,
                            m_SelectedMode.Characteristic,
                            m_ResetTotalisers,
                            m_SelectedInsertionPoint.Point);
        }

        /// <summary>
        /// Loads a device reading. The version is parsed first because the diameter branch below
        /// depends on it. Most members are written through their fields, so their setters' side
        /// effects and change notifications don't run.
        /// </summary>
        public void PopulateValues(PrimeProbeData data)
        {

            // Version number
            m_Version = new Version(data.VersionNumber);            

            // Velocity
            VelocityUnitsSelector.SelectedDataType = DataTypeEnum.Velocity;
            // Display velocity is forced to m/s because data.Velocity is stored unconverted as
            // both m_Velocity and the m/s copy.
            VelocityUnitsSelector.SelectedUnits = UnitsEnum.MetresPerSecond;

            // Flow rate
            FlowUnitsSelector.SelectedDataType = DataTypeEnum.FlowRate;


            // Cut off
            m_PipeUnitsSelector.SelectedDataType = DataTypeEnum.PipeDiameter;
            CutOffUnitsSelector.SelectedDataType = DataTypeEnum.Velocity;

            // Pipe diameter
            m_pipeDiameter = data.PipeDiameter;

            // From 3.40 the stored diameter is in the probe's pipe units, data.PipeUnits.
            if (IsVersion3_40orGreater)
                m_pipeDiameterInMilliMeters = Unit.ConvertUnits(m_pipeDiameter, data.PipeUnits, UnitsEnum.Millimetre);
            else
                m_pipeDiameterInMilliMeters = m_pipeDiameter;

            // Assigned after the millimetre copy, because the pipe unit handler rebuilds
            // PipeDiameter from that copy.
            m_PipeUnitsSelector.SelectedUnits = data.PipeUnits;
            // List.Find returns null when no entry has the device's Point.
            m_SelectedInsertionPoint = this.InsertionPoints.Find(p => p.Point == data.InsertionPoint);
            // An exact frequency match picks that entry; any other value falls back to the last
            // entry, CustomOutput. The raw value is kept in MaximumOutputFrequecy on the next
            // line.
            SelectedOutputFrequency = this.OutputFrequencyList.Find(p => p.Frequency == data.MaximumFrequency) ?? this.OutputFrequencyList.Last();
            MaximumOutputFrequecy = data.MaximumFrequency;

            // Velocity
            m_Velocity = data.Velocity;

            // Flow
            m_FlowUnitsSelector.SelectedUnits = data.FlowUnits;
            m_VelocityInMetresPerSec = data.Velocity; // Always set in SI units of m/sec
            // Runs after the flow units and the millimetre diameter are set, since it reads both.
            ConvertVelocityToFlow();

            
            m_SelectedOutput1 = this.Output1.Find(p => p.OutputFunction == data.Output1Function);
            
            m_SelectedOutput2 = this.Output1.Find(p => p.OutputFunction == data.Output2Function);

            string[] pulseDurationArray = null;
            // Some values include units, some don't
            pulseDurationArray = data.PulseDuration.Split(' ');
            // Make sure we only take the integer 
            int pulseDurationOnly = (int)Convert.ToDouble(pulseDurationArray[0]);
            // For "125 ms" the split gives "125" and "ms", so the number 125 selects the 125 ms
            // entry and the units are copied. For "2000" there is only one part, and the entry
            // keeps its own units. A number not in the list, such as 62, gives null.
            m_SelectedPulseDuration = this.PulseDurationEntries.Find(p => p.Duration == pulseDurationOnly);
            // Set the units if possible
            if (pulseDurationArray.Length == 2)
            {
                // This changes Units on the list entry itself, so the new units show wherever that
                // entry is displayed.
                m_SelectedPulseDuration.Units = pulseDurationArray[1];
            }

            // Important! Always set in SI units
            m_ZeroCutOff = data.ZeroCutOff;
            // This is the only place the mm/s copy is written; cut-off unit changes convert from
            // it.
            m_ZeroCutOffInMillimetresPerSec = m_ZeroCutOff;

            m_EnergySaveMode = data.EnergySavingMode;
            m_EmptyPipeDetection = data.EmptyPipeDetection;
            m_ResetTotalisers = false;

            m_ProfileFactor = data.ProfilingFactor;
            m_InsertionFactor = data.InsertionFactor;
            
            m_SkipThreshold = data.SkipThreshold;
            m_TimeConstant = data.TimeConstant;

            // Matched by Characteristic; a mode not in the list leaves null.
            m_SelectedMode = m_Modes.Find(p => p.Characteristic == data.Mode);
        }

        /// <summary>
        /// Computes flow as pi r squared times velocity. The diameter in mm is divided by 1000 and
        /// by 2 to give the radius in metres; the area in square metres times m/s gives cubic
        /// metres per second, and times 1000 gives L/s. For 100 mm at 1 m/s: r = 0.05, r squared =
        /// 0.0025, area about 0.007854, flow about 7.854 L/s. Flow is set through its property so
        /// the view is notified.
        /// </summary>
        private void ConvertVelocityToFlow()
        {
                // Convert the velocity into the Volumetric flow
                double flow = (m_pipeDiameterInMilliMeters / 1000) / 2;
                flow = Math.Pow(flow, 2);
                m_FlowInLitresPerSec = (Math.PI * flow) * m_VelocityInMetresPerSec * 1000;

                if (m_FlowUnitsSelector.SelectedUnits != UnitsEnum.LitresPerSecond)
                {
                    Flow = Unit.ConvertUnits(m_FlowInLitresPerSec, UnitsEnum.LitresPerSecond, m_FlowUnitsSelector.SelectedUnits);
                }
                else
                {
                    Flow = m_FlowInLitresPerSec;
                }
        }

        /// <summary>
        /// Does nothing unless Automatic is on; the factors are set through their properties, so
        /// the view is notified.
        /// </summary>
        void UpdateInsertionAndProfileFactors()
        {
            if (m_Automatic)
            {
                // Convert.ToInt32 rounds the millimetre diameter to the nearest whole number, half to even.
                var maths = new ProfilingMaths(Convert.ToInt32(m_pipeDiameterInMilliMeters), m_SelectedInsertionPoint.Point);

                InsertionFactor = maths.GetFi();
                ProfileFactor = maths.GetFp();
            }
        }

        private UnitsViewModel m_PipeUnitsSelector;

        private List<InsertionPoint> m_InsertionPoints;
        private InsertionPoint m_SelectedInsertionPoint;

        private List<Mode> m_Modes;
        private Mode m_SelectedMode;

        private bool m_IsVelocity = true;
        private bool m_IsFlow;

        private UnitsViewModel m_VelocityUnitsSelector;
        private UnitsViewModel m_FlowUnitsSelector;

        private double m_Velocity;
        private double m_Flow;

        private List<Output> m_Output1;
        private List<Output> m_Output2;

        private Output m_SelectedOutput1;
        private Output m_SelectedOutput2;

        private double m_ZeroCutOff;
        private UnitsViewModel m_CutOffUnitsSelector;

        private List<PulseDuration> m_PulseDurationEntries;
        private PulseDuration m_SelectedPulseDuration;

        private double m_MaxOutputFrequency;
        private List<OutputFrequency> m_OutputFrequencyList;
        private bool m_MaxFreqEnabled;
        private OutputFrequency m_SelectedOutputFrequency;

        private bool m_ResetTotalisers;
        private bool m_EmptyPipeDetection;

        private bool m_EnergySaveMode;

        private bool m_Automatic;
        private bool m_ChangeFromDefault;

        private double m_InsertionFactor;
        private double m_ProfileFactor;
        private int m_SkipThreshold;
        private double m_TimeConstant;

        private string m_SerialNumber;

        /// <summary>
        /// Fixed-unit copies behind the display values (flow in L/s, velocity in m/s, cut-off in
        /// mm/s, diameter in mm); each unit-change handler converts from these, never from the
        /// display fields.
        /// </summary>
        private double m_FlowInLitresPerSec;
        private double m_VelocityInMetresPerSec;
        private double m_ZeroCutOffInMillimetresPerSec;
        private double m_pipeDiameterInMilliMeters;

        private double m_pipeDiameter;

        /// <summary>
        /// Set once in the constructor; ProgramPrimeProbe2 sends the packed settings to it.
        /// </summary>
        private PrimeProbeDevice m_device;
        private RelayCommand m_ProgramProbe2Command;
    }
}
