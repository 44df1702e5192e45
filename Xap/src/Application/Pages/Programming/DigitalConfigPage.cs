/*
 * Backs the settings page for one digital input of a logger channel: either its A side or its B
 * side, as chosen by the isTypeB constructor flag. A static, name-sorted table of sensor profiles
 * is built once. Each page either copies that table (A) or builds a smaller unidirectional and
 * event list (B), and OnPopulate then OnPostPopulate read the channel's current commands into
 * properties and select the profile matching the stored sensor index. Setters for calibration
 * factors, meter units and power write straight into the channel's command objects or recompute
 * the converted factors, while the apply methods copy the rest into the DigitalCommand and
 * Totaliser fields. The A and B pages talk through the public events: the A page raises
 * NotifyPropertyUpdated, and the B page raises NotifyEnableBUpdated and NotifyB_Reading_Updated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using Valmebex.Data;
using Valmebex.MVVM;
using Valmebex.Utilities;
using Xap.Foundation;
using Xap.Foundation.Commands.Fields;
using Xap.Foundation.Commands;
using Xap.Properties;
using Xap.Application.ViewModels;
using EventType = Valmebex.Data.EventType;


namespace Xap.Application.Pages.Programming
{
    /// <summary>
    /// Each instance edits one side of a DigitalChannel; m_isTypeB decides which side, and many
    /// setters and both apply paths branch on it.
    /// </summary>
    public class DigitalConfigPage : ChannelConfigPage
    {
        /// <summary>
        /// Log tag used when ApplySettings logs an unexpected exception.
        /// </summary>
        private const string TAG = "DigitalConfigPage";

        /// <summary>
        /// Context captured by the constructor; RefreshCalibrationUnits uses it to run view
        /// refreshes synchronously on that context's thread.
        /// </summary>
        private SynchronizationContext m_Context;


        #region Public events
        public delegate void PropertyUpdated(object sender);
        /// <summary>
        /// Raised only on the A page, from NotifyTypeBOfChanges, with this page as the argument,
        /// when the data type or the sensor profile changes.
        /// </summary>
        public event PropertyUpdated NotifyPropertyUpdated;

        public delegate void EnabledUpdated(object sender);
        /// <summary>
        /// Raised only on the B page, from NotifyA; the argument is the page's IsEnabled value
        /// passed in the sender slot, not the page itself.
        /// </summary>
        public event EnabledUpdated NotifyEnableBUpdated;

        public delegate void B_ReadingsUpated(object sender);
        /// <summary>
        /// Raised only on the B page when MeterReadingB or FCALB is assigned, before that
        /// property's change notification goes out.
        /// </summary>
        public event B_ReadingsUpated NotifyB_Reading_Updated;

        public delegate void SensorProfileUpdaed(object sender);
        /// <summary>
        /// Raised after a sensor profile change made outside population; the new profile, not the
        /// page, is passed as the argument.
        /// </summary>
        public event SensorProfileUpdaed NotifySensorProfileUpdaed;

        #endregion

        #region Sensor profile

        /// <summary>
        /// Replaces this page's SensorProfileList with the four event-logging profiles (indices 14
        /// to 17), sorted by name. The property is set to null first, so listeners see a null list
        /// and then the new array. The static lock serializes this with every other page's list
        /// building.
        /// </summary>
        public void PopulateSensorProfilesForEventLogging()
        {
            
            List<DigitalSensorProfile> profiles;
            DigitalSensorProfile profile;

            lock (DigitalSensorProfileLock)
            {

                SensorProfileList = null;
                profiles = new List<DigitalSensorProfile>();

                // Every event profile uses RisingFalling except Rainfall, which uses FallingEdge;
                // all are continuously powered and carry no digital sensor type.
                profile = new DigitalSensorProfile("Event", 14);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("Overflow", 15);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("Current clamp", 16);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("Rainfall", 17);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.FallingEdge;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);


                // After sorting by Name, positions in the array no longer follow SensorIndex, so
                // OnPostPopulate finds profiles by index. String.CompareTo compares using the
                // current culture.
                profiles.Sort((p1, p2) => p1.Name.CompareTo(p2.Name));

                SensorProfileList = profiles.ToArray();

            }
        }
        /// <summary>
        /// Builds the B page's choice list: the five unidirectional ForwardA profiles plus the four
        /// event profiles, so no bidirectional profile can be picked for side B.
        /// </summary>
        public void PopulateSensorProfilesForUniDirectionalAndEventLogging()
        {
            lock (DigitalSensorProfileLock)
            {

                var profiles = new List<DigitalSensorProfile>();
                SensorProfileList = null;
                DigitalSensorProfile profile;

                profile = new DigitalSensorProfile("Cyble LF", 5);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.CombineFlows = false;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profile.EventType = EventType.None;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("LRP", 8);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.EventType = EventType.None;
                profile.PoweredContinuously = false;
                profiles.Add(profile);

                // Only this profile in the list sets UseVoltageDoubler. ApplySettings writes
                // VoltageDoubler only when the profile has a value, so with the other profiles the
                // command field keeps its current value.
                profile = new DigitalSensorProfile("HRP", 7) { UseVoltageDoubler = true };
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.CombineFlows = false;
                profile.EventType = EventType.None;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profiles.Add(profile);

                // The contact closure profile sets no DataType, so it keeps whatever the
                // DigitalSensorProfile constructor gives it.
                profile = new DigitalSensorProfile(Resources.sGeneralContactClosure, 6);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.EventType = EventType.None;
                profile.CombineFlows = false;
                profile.PoweredContinuously = false;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("CLA-VAL E-FlowMeter", 13);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.EventType = EventType.None;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = true;
                profiles.Add(profile);


                profile = new DigitalSensorProfile("Event", 14);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("Overflow", 15);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("Current clamp", 16);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);

                profile = new DigitalSensorProfile("Rainfall", 17);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.FallingEdge;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Flow;
                profile.PoweredContinuously = true;
                profiles.Add(profile);

                profiles.Sort((p1, p2) => p1.Name.CompareTo(p2.Name));

                SensorProfileList = profiles.ToArray();
            }


        }
        /// <summary>
        /// Creates the lock before PopulateBaseDigitalSensorProfiles locks on it, since locking on
        /// a null reference throws. As a static constructor it runs once, before the first instance
        /// is made or any static member is used.
        /// </summary>
        static DigitalConfigPage()
        {
            

            FullSensorProfileList = null;
            DigitalSensorProfileLock = new object();
            PopulateBaseDigitalSensorProfiles();
        }
        /// <summary>
        /// Populates the static sensor profile list.
        /// </summary>
        private static void PopulateBaseDigitalSensorProfiles()
        {
            // Because the null check sits inside the lock, a second call returns without
            // rebuilding the table.
            lock (DigitalSensorProfileLock)
            {
                if (FullSensorProfileList != null)
                {
                    return;
                }

                // The full table holds seventeen profiles with indices 1 to 17, each used once.
                // Eight are bidirectional with CombineFlows true, five are unidirectional ForwardA
                // with CombineFlows false, and four are event-logging.
                var profiles = new List<DigitalSensorProfile>();

                DigitalSensorProfile profile;

                profile = new DigitalSensorProfile("ABB", 1);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.ForwardAReverseB;
                profile.EventType = EventType.None;
                profile.CombineFlows = true;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("Magflow", 9);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.ForwardAReverseB;
                profile.EventType = EventType.None;
                profile.CombineFlows = true;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("PrimeProbe2", 12);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.ForwardAReverseB;
                profile.EventType = EventType.None;
                profile.CombineFlows = true;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("PrimeMag", 11);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.ForwardAReverseB;
                profile.CombineFlows = true;
                profile.EventType = EventType.None;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;                
                profiles.Add(profile);
                 
                // Bidirectional profiles use either ForwardAReverseB or PulsesAInverseB; the
                // combination meter further down is the one that uses ForwardAForwardB.
                profile = new DigitalSensorProfile("PR7", 10);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.PulsesAInverseB;
                profile.EventType = EventType.None;
                profile.CombineFlows = true;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false; 
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("BPG 20", 2);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.PulsesAInverseB;
                profile.EventType = EventType.None;
                profile.CombineFlows = true;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false; 
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("Cyble HF", 4);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.PulsesAInverseB;
                profile.CombineFlows = true;
                profile.DataType = DataTypeEnum.Pulse;
                profile.EventType = EventType.None;
                profile.PoweredContinuously = false; 
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("Cyble LF", 5);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.CombineFlows = false;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.EventType = EventType.None;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false; 
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("LRP", 8);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.EventType = EventType.None;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profiles.Add(profile);
                
                profile = new DigitalSensorProfile("HRP", 7) { UseVoltageDoubler = true };
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.EventType = EventType.None;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profiles.Add(profile);
                 
                // Index 3 is the only ForwardAForwardB profile. ShowTwoMeterReadings tests
                // SensorIndex 3 to show both readings, and ApplySettings tests it to write
                // converted_fcalb directly.
                profile = new DigitalSensorProfile(Resources.sCombinationMeter, 3);
                profile.FlowType = FlowSensor.Bidirectional;
                profile.SensorType = DigitalSensorType.ForwardAForwardB;
                profile.EventType = EventType.None;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = false;
                profile.CombineFlows = true;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile(Resources.sGeneralContactClosure, 6);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.EventType = EventType.None;
                profile.CombineFlows = false;
                profile.PoweredContinuously = false;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("CLA-VAL E-FlowMeter", 13);
                profile.FlowType = FlowSensor.Unidirectional;
                profile.SensorType = DigitalSensorType.ForwardA;
                profile.EventType = EventType.None;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = true; 
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("Event", 14);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = true;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("Overflow", 15);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = true;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("Current clamp", 16);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.RisingFalling;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = true;
                profiles.Add(profile);
                 
                profile = new DigitalSensorProfile("Rainfall", 17);
                profile.FlowType = FlowSensor.EventLogging;
                profile.SensorType = DigitalSensorType.None;
                profile.EventType = EventType.FallingEdge;
                profile.CombineFlows = false;
                profile.DataType = DataTypeEnum.Pulse;
                profile.PoweredContinuously = true;
                profiles.Add(profile);
                 
                    // The same name sort as the per-page lists is used. The field is assigned only
                    // after the whole table is built.
                    profiles.Sort((p1, p2) => p1.Name.CompareTo(p2.Name));

                    FullSensorProfileList = profiles.ToArray();
            }
        
    }


        #endregion

        #region Properties

        /// <summary>
        /// True on the A page, and on the B page only while the profile isn't bidirectional.
        /// Example: a B page with a bidirectional profile gives !true || false, which is false.
        /// </summary>
        public bool ShowSensorCombo
        {
            get
            {
                return !IsTypeB || IsNotBidirectional;
            }
        }

        /// <summary>
        /// A plain flag that raises no change notification; callers raise it through
        /// TriggerDisableB. ApplySettings on the A page reads it when deciding whether to write
        /// ForwardAForwardB.
        /// </summary>
        public bool DisableB
        {
            get { return m_bDisabled; }
            set { m_bDisabled = value; }
        }

        /// <summary>
        /// Set by OnSelectedSensorProfileChanged on the B page: true for bidirectional profiles,
        /// false otherwise.
        /// </summary>
        public bool DisableControlsB
        {
            set
            {
                m_pageBDisabled = value;
                OnPropertyChanged(() => DisableControlsB);
            }
            get
            {
                return m_pageBDisabled;
            }
        }

        /// <summary>
        /// ShowSensorCombo is derived from this flag, so its change is raised too. The constructor
        /// writes m_isTypeB directly, so construction raises neither.
        /// </summary>
        public bool IsTypeB
        {
            get { return m_isTypeB; }
            set
            { 
                m_isTypeB = value;
                OnPropertyChanged(() => IsTypeB);
                OnPropertyChanged(() => ShowSensorCombo);
            }
        }

        /// <summary>
        /// Stored total for side A; the apply methods split it into the integer and fractional
        /// totaliser fields.
        /// </summary>
        public double MeterReadingA
        {
            get
            {
                return m_MeterReadingA;
            }
            set
            {
                m_MeterReadingA = value;
                OnPropertyChanged(() => MeterReadingA);
            }
        }

        /// <summary>
        /// True only for unidirectional profiles. Reading it needs SelectedSensorProfile to be set,
        /// because the getter dereferences it. ApplySettings uses it to pick converted_fcalb for
        /// FCALB.
        /// </summary>
        public bool TwoFcals
        {
            get
            {
                if (SelectedSensorProfile.FlowType == FlowSensor.Unidirectional)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Setting this updates both the displayed value and MeterReadingA, raising both
        /// notifications; UpdateDisplayMeterReadingA changes only the displayed value.
        /// </summary>
        public double DisplayMeterReadingA
        {
            get
            {
                return m_DisplayMeterReadingA;
            }
            set
            {
                UpdateDisplayMeterReadingA(value);
                MeterReadingA = value;
            }
        }

        public double DisplayMeterReadingB
        {
            get
            {
                return m_DisplayMeterReadingB;
            }
            set
            {
                UpdateDisplayMeterReadingB(value);
                MeterReadingB = value;
            }
        }


        /// <summary>
        /// On the B page, NotifyB_Reading_Updated fires before the property change notification.
        /// </summary>
        public double MeterReadingB
        {
            get
            {
                return m_MeterReadingB;
            }
            set
            {
                m_MeterReadingB = value;
                if (IsTypeB)
                {
                    if(NotifyB_Reading_Updated !=null)NotifyB_Reading_Updated(this);
                }
                OnPropertyChanged(() => MeterReadingB);
            }
        }

        public ContextCollection<TotaliserUnit> AvaliableTotaliserUnits
        {
            get { return m_AvaliableTotaliserUnits; }
            set
            {
                m_AvaliableTotaliserUnits = value;
                OnPropertyChanged(() => AvaliableTotaliserUnits);
            }
        }

        /// <summary>
        /// When the unit changes from an earlier non-null unit, FCALA is converted from the
        /// calibration unit's per-pulse units into the new unit and written to TCALA on the
        /// channel's totaliser. The first assignment, made while the field is still null, writes
        /// nothing.
        /// </summary>
        public TotaliserUnit MeterUnitA
        {
            get { return m_MeterUnitA; }
            set
            {
                if (value != m_MeterUnitA && m_MeterUnitA != null)
                {
                    var updatedMeterReading = MeterReadingA;
                    // SelectedCalibrationUnit and value must both be non-null at this point. The
                    // converted factor is narrowed to float for the command field.
                    updatedMeterReading = Unit.ConvertUnits(FCALA, SelectedCalibrationUnit.PerPulseUnits, (UnitsEnum)value.Unit);

                    Channel.Totaliser.TCALA.Value = (float)updatedMeterReading;

                }

                m_MeterUnitA = value;
                OnPropertyChanged(() => MeterUnitA);
            }
        }

        /// <summary>
        /// Changes only the displayed reading and its notification; MeterReadingA is left as it
        /// was.
        /// </summary>
        public void UpdateDisplayMeterReadingA(double meterReading)
        {
            m_DisplayMeterReadingA = meterReading;
            OnPropertyChanged(() => DisplayMeterReadingA);
        }
        public void UpdateDisplayMeterReadingB(double meterReading)
        {
            m_DisplayMeterReadingB = meterReading;
            OnPropertyChanged(() => DisplayMeterReadingB);
        }

        /// <summary>
        /// Follows the same rule as MeterUnitA, using FCALB and TCALB for side B.
        /// </summary>
        public TotaliserUnit MeterUnitB
        {
            get { return m_MeterUnitB; }
            set
            {
                if (value != m_MeterUnitB && m_MeterUnitB != null)
                {

                    var updatedMeterReading = Unit.ConvertUnits(FCALB, SelectedCalibrationUnit.PerPulseUnits, (UnitsEnum)value.Unit);
                    Channel.Totaliser.TCALB.Value = (float)updatedMeterReading;
                }

                m_MeterUnitB = value;    
                OnPropertyChanged(() => MeterUnitB);
            }
        }
 


        /// <summary>
        /// ConvertFCALS and ConvertBackFCALS both convert through this unit, but changing it here
        /// does not recompute the converted factors.
        /// </summary>
        public CalibrationUnit SelectedCalibrationUnit
        {
            get { return m_SelectedCalibrationUnit; }
            set
            {
                m_SelectedCalibrationUnit = value;

                OnPropertyChanged(() => SelectedCalibrationUnit);

            }
        }

        /// <summary>
        /// A zero factor is stored as 1.0, so entering 0 reads back as 1.0. FCALB's notification is
        /// raised as well, so views bound to it refresh after side A changes.
        /// </summary>
        public double FCALA
        {
            get { return m_FCALA; }
            set
            {
                if (value == 0.0)
                {
                    m_FCALA = 1.0;
                }
                else
                {
                    m_FCALA = value;
                }

                OnPropertyChanged(() => FCALA);
                OnPropertyChanged(() => FCALB);

                // Outside population, the converted factors are recomputed and the channel
                // recalculates side A's totaliser calibration from the stored factor.
                if (!IsPopulating)
                {
                    ConvertFCALS();
                    Channel.CalcTotaliserCalibration(m_FCALA, SubChannel.A);
                }
                else
                {
                    // ConvertFCALS returns early during population, so converted_fcala is taken
                    // from the incoming value rounded to three places; for example, 2.34567
                    // becomes 2.346f.
                    converted_fcala = Convert.ToSingle(System.Math.Round(value, 3));
                }


            }
        }

        /// <summary>
        /// Zero becomes 1.0, as for FCALA. There is no population branch here, so converted_fcalb
        /// keeps its earlier value until ConvertFCALS runs outside population.
        /// </summary>
        public double FCALB
        {
            get { return m_FCALB; }
            set
            {
                if (value == 0.0)
                {
                    m_FCALB = 1.0;
                }
                else
                {
                    m_FCALB = value;
                }

                if (IsTypeB)
                {
                    if(NotifyB_Reading_Updated != null)NotifyB_Reading_Updated(this);
                }

                OnPropertyChanged(() => FCALB);

                if (!IsPopulating)
                {
                    ConvertFCALS();
                    Channel.CalcTotaliserCalibration(m_FCALB, SubChannel.B);
                }


            }
        }

        /// <summary>
        /// Writes straight through to the channel's ContinuousPower command field. An A-side
        /// ApplySettings later overwrites that field from the profile whenever the profile has a
        /// PoweredContinuously value.
        /// </summary>
        public bool PowerContinuously
        {
            get { return m_PowerContinuously; }
            set
            {
                m_PowerContinuously = value;
                Channel.DigitalCommand.ContinuousPower.Value = value;
                OnPropertyChanged(() => PowerContinuously);
            }
        }

        /// <summary>
        /// True only for the index 3 profile, the single ForwardAForwardB entry in the full table;
        /// reading it needs a selected profile.
        /// </summary>
        public bool ShowTwoMeterReadings
        {
            get
            {
                return SelectedSensorProfile.SensorIndex == 3;
            }
        }

        /// <summary>
        /// Hides the base Channel behind a typed view. The getter casts, so a non-digital channel
        /// stored in the base throws InvalidCastException.
        /// </summary>
        public new DigitalChannel Channel
        {
            get
            {
                return (DigitalChannel)base.Channel;
            }
            set
            {
                base.Channel = value;
            }
        }

        /// <summary>
        /// A null value is ignored and the current profile stays. The field is updated before
        /// OnSelectedSensorProfileChanged runs, so anything that handler triggers reads the new
        /// profile.
        /// </summary>
        public DigitalSensorProfile SelectedSensorProfile
        {
            get { return m_SelectedSensorProfile; }
            set
            {
                if (value != null)
                {
                    var currentProfile = m_SelectedSensorProfile;
                    m_SelectedSensorProfile = value;
                    OnSelectedSensorProfileChanged(value, currentProfile);
                    OnPropertyChanged(() => SelectedSensorProfile);
                }
            }
        }

        /// <summary>
        /// Set from outside this class. The B side of ApplySettings reads it to decide whether the
        /// shared sensor type becomes ForwardAForwardB or falls back to ForwardA.
        /// </summary>
        public bool UnidirectionalA { get; set; }

        public bool IsNotBidirectional
        {
            get { return !IsBidirectional; }
        }

        public bool IsBidirectional
        {
            get { return m_IsBidirectional; }
            set
            {
                m_IsBidirectional = value;
                OnPropertyChanged(() => IsBidirectional);
                OnPropertyChanged(() => IsNotBidirectional);
            }
        }

        public bool IsNotEventLogging
        {
            get { return !IsEventLogging; }
        }

        /// <summary>
        /// Event logging turns both alarms off. Otherwise HasAlarm is turned on unless the logger
        /// type's name contains the literal below. HasAlarmB is turned on only on the B page with a
        /// ForwardA profile; in every other case it keeps its previous value.
        /// </summary>
        public bool IsEventLogging
        {
            get { return m_IsEventLogging; }
            set
            {
                m_IsEventLogging = value;
                
                if (m_IsEventLogging)
                {
                    HasAlarm = false;
                    HasAlarmB = false;
                }
                else
                {
                    HasAlarm = true;
                    // This reads Device.LoggerInformation on every non-event assignment, including
                    // the one the constructor makes for bidirectional profiles.
                    if (Device.LoggerInformation.LoggerType.ToString().Contains("PrimeLog"))
                    {
                        HasAlarm = false;
                    }
                    if ((SelectedSensorProfile != null) && SelectedSensorProfile.SensorType == DigitalSensorType.ForwardA && IsTypeB)
                    {
                        HasAlarmB = true;
                    }
                }

                OnPropertyChanged(() => IsEventLogging);
                OnPropertyChanged(() => IsNotEventLogging);
            }
        }

        /// <summary>
        /// Per-page array of choices: OnPopulate fills it and OnPostPopulate picks
        /// SelectedSensorProfile from it.
        /// </summary>
        public DigitalSensorProfile[] SensorProfileList
        {
            get { return m_SensorProfileList; }
            set
            {
                m_SensorProfileList = value;
                OnPropertyChanged(() => SensorProfileList);
            }
        }

        #endregion
        private string m_channelname = "";
        /// <summary>
        /// Wires the unit selector events, builds the filtered calibration unit view on the given
        /// context, selects a litres calibration unit, loads the totaliser units, and presets the
        /// bidirectional and event-logging flags from the static profile with the given index.
        /// </summary>
        public DigitalConfigPage( DigitalChannel channel, IEnumerable<TimeInterval> loggingIntervals, XapDevice device, SynchronizationContext context, bool isTypeB, int SensorIndex) : base(channel, loggingIntervals, device)
        {
            DisplayName = Resources.sDigitalConfigPage_Header;
            
            // This must be stored before the Send below, because RefreshCalibrationUnits, which
            // runs inside it, posts through m_Context.
            m_Context = context;
            // These handlers are attached before the view source exists, and
            // RefreshCalibrationUnits checks for null, so a data type change at this stage doesn't
            // refresh anything.
            UnitsSelector.SelectedDataTypeChanged += UnitsSelector_SelectedDataTypeChanged;
            UnitsSelector.FilterDataTypes += UnitsSelector_FilterDataTypes;
            AvaliableCalibrationUnits = new ContextCollection<CalibrationUnit>(context);
            AvaliableCalibrationUnits.AddRange(CalibrationUnit.AvaliableUnits);
            // Send runs the delegate synchronously on the context. The view source and its view
            // are therefore created on that context's thread, and the filter is attached before
            // the first refresh; the first unit that passes the filter becomes current.
            context.Send(p =>
            {
                m_CalibrationUnitsViewSource = new CollectionViewSource() { Source = AvaliableCalibrationUnits };
                m_CalibrationUnitsViewSource.Filter += m_CalibrationUnitsViewSource_Filter;
                RefreshCalibrationUnits();
                
                m_CalibrationUnitsViewSource.View.MoveCurrentToFirst();
            }, null);


            // Defaults to the first calibration unit measured in litres, or null if there is none.
            // OnPopulate may replace it with a unit matching the channel's data type.
            SelectedCalibrationUnit = AvaliableCalibrationUnits.FirstOrDefault(p => p.DataUnit == UnitsEnum.litres);

            AvaliableTotaliserUnits = new ContextCollection<TotaliserUnit>(context);
            AvaliableTotaliserUnits.AddRange(TotaliserUnit.GetUnits());

            m_device = device;

            m_channelname = channel.ToString();
            // Backing fields are written directly, so construction raises no change notifications
            // for these values.
            m_isTypeB = isTypeB;
            m_SensorIndex = SensorIndex;

            // The index is looked up in the static table, not the per-page list, to preset the
            // flags before population. Bidirectional profiles clear event logging and
            // event-logging profiles set it; unidirectional profiles and unknown indices leave
            // IsEventLogging untouched.
            var profile = FullSensorProfileList.FirstOrDefault(p => p.SensorIndex == SensorIndex);
            if (profile != null)
            {
                if (profile.FlowType == FlowSensor.Bidirectional)
                {
                    m_IsBidirectional = true;
                    IsEventLogging = false;
                }
                else
                {
                    m_IsBidirectional = false;

                    if (profile.FlowType == FlowSensor.EventLogging)
                    {
                        IsEventLogging = true;
                    }
                }
            }
        
            // Replaces the header set above with the channel's text plus a side suffix; for
            // example, a channel whose ToString gives "3" is shown as "3b" on the B page.
            if (m_isTypeB)
                DisplayName = channel.ToString() + "b";
            else
                DisplayName = channel.ToString() + "a";
        }

        /// <summary>
        /// Filtered view of AvaliableCalibrationUnits that shows only units whose data type matches
        /// the unit selector's.
        /// </summary>
        public ICollectionView CalibrationUnits { get { return m_CalibrationUnitsViewSource.View; } }

        /// <summary>
        /// Accepts a unit only when its DataType equals the selector's data type. The source only
        /// ever holds CalibrationUnit items.
        /// </summary>
        private void m_CalibrationUnitsViewSource_Filter(object sender, FilterEventArgs e)
        {
            e.Accepted = (e.Item as CalibrationUnit).DataType == UnitsSelector.SelectedDataType;
        }

        /// <summary>
        /// Reapplies the filter on the context's thread and, if the current item was filtered away,
        /// makes the first remaining unit current. It does nothing until the constructor has
        /// created the view source.
        /// </summary>
        private void RefreshCalibrationUnits()
        {
            if (m_CalibrationUnitsViewSource != null)
            {
                m_Context.Send(p =>
                {
                    m_CalibrationUnitsViewSource.View.Refresh();

                    if (m_CalibrationUnitsViewSource.View.CurrentItem == null)
                    {
                        m_CalibrationUnitsViewSource.View.MoveCurrentToFirst();
                    }
                }, null);
            }
        }

        /// <summary>
        /// A data type change refilters the calibration units and, on the A page, notifies the B
        /// page.
        /// </summary>
        void UnitsSelector_SelectedDataTypeChanged(object sender, System.EventArgs e)
        {
            RefreshCalibrationUnits();
            NotifyTypeBOfChanges();
        }
        /// <summary>
        /// Writes the totaliser readings and converted calibration factors for both sides, then the
        /// intervals. showboth decides whether FCALB gets side B's factor or a copy of side A's.
        /// Unlike ApplySettings, it recomputes the converted factors first and doesn't branch on
        /// IsTypeB.
        /// </summary>
        public  void ApplySettingConfigSummary(bool showboth)
        {
            base.ApplySettings();

            // Splits the reading into whole and fractional parts: 1234.567 gives 1234 and 0.567.
            // The cast truncates toward zero and the fraction is made positive, so -2.5 gives -2
            // and 0.5.
            var meterValue = (int)MeterReadingA;
            var fractionValue = Math.Abs(MeterReadingA - meterValue);
            Channel.Totaliser.CurrentValueA.Value = meterValue;
            Channel.Totaliser.FractionalA.Value = (float)fractionValue;
            Channel.Totaliser.VolumeUnitsA.Value = MeterUnitA;

            meterValue = (int)MeterReadingB;
            fractionValue = Math.Abs(MeterReadingB - meterValue);
            Channel.Totaliser.CurrentValueB.Value = meterValue;
            Channel.Totaliser.FractionalB.Value = (float)fractionValue;
            Channel.Totaliser.VolumeUnitsB.Value = MeterUnitB;

            // Recomputed here so the written factors follow the current FCAL values and units;
            // while populating, this call returns without doing anything.
            ConvertFCALS();

            Channel.DigitalCommand.FCALA.Value = converted_fcala;
            if (showboth)
            {
                Channel.DigitalCommand.FCALB.Value = converted_fcalb;
            }
            else
            {
                Channel.DigitalCommand.FCALB.Value = converted_fcala;
            }

            SetIntervals(SelectedLoggingInterval);
        }


        /// <summary>
        /// The A page writes the full digital configuration. The B page shares the channel's
        /// DigitalCommand, so it writes only its own event type and may rewrite the shared sensor
        /// type.
        /// </summary>
        public override void ApplySettings()
        {
            try
            {

                base.ApplySettings();

                if (!IsTypeB)
                {

                    Channel.DigitalCommand.Enabled.Value = IsEnabled;
                    // Needs SelectedSensorProfile. A null profile throws here and lands in the
                    // general catch, keeping only the writes made before it.
                    Channel.DigitalCommand.SensorType.DigitalEventsA = SelectedSensorProfile.EventType;
                    Channel.DigitalCommand.SensorType.DigitalSensorType = SelectedSensorProfile.SensorType;

                    // Nullable profile settings are written only when present, so a profile
                    // without them leaves the command field's current value.
                    if (SelectedSensorProfile.PoweredContinuously.HasValue)
                    {
                        Channel.DigitalCommand.ContinuousPower.Value = SelectedSensorProfile.PoweredContinuously.Value;
                    }
                    if (SelectedSensorProfile.UseVoltageDoubler.HasValue)
                    {
                        Channel.DigitalCommand.VoltageDoubler.Value = SelectedSensorProfile.UseVoltageDoubler.Value;
                    }

                    // CombineFlows is read without a HasValue check; if it had no value, the
                    // InvalidOperationException would be logged by the catch below.
                    Channel.DigitalCommand.CombinePulseCounts.Value = SelectedSensorProfile.CombineFlows.Value;
                    if (UnitsSelector.SelectedDataType == DataTypeEnum.Pulse)
                        Channel.DigitalCommand.RateLoggingEnum.Value = 1;
                    else
                        Channel.DigitalCommand.RateLoggingEnum.Value = 0;

                    // These fixed values are written on every A-side apply, whatever profile is
                    // selected.
                    Channel.DigitalCommand.FlashFireWidth.Value = 2;
                    Channel.DigitalCommand.FlashFire0.Value = 60;
                    Channel.DigitalCommand.FlashFire1.Value = 60;
                    Channel.DigitalCommand.FlashFire2.Value = 29;
                    Channel.DigitalCommand.FlashFire3.Value = 14;
                    Channel.DigitalCommand.FlashFire4.Value = 9;
                    Channel.DigitalCommand.FlashFire5.Value = 6;
                    Channel.DigitalCommand.FlashFire6.Value = 2;
                    Channel.DigitalCommand.FlashFire7.Value = 1;
                    // Same whole and fractional split as in ApplySettingConfigSummary, done for
                    // each side.
                    var meterValue = (int)MeterReadingA;
                    var fractionValue = Math.Abs(MeterReadingA - meterValue);
                    Channel.Totaliser.CurrentValueA.Value = meterValue;
                    Channel.Totaliser.FractionalA.Value = (float)fractionValue;
                    Channel.Totaliser.VolumeUnitsA.Value = MeterUnitA;

                    meterValue = (int)MeterReadingB;
                    fractionValue = Math.Abs(MeterReadingB - meterValue);
                    Channel.Totaliser.CurrentValueB.Value = meterValue;
                    Channel.Totaliser.FractionalB.Value = (float)fractionValue;
                    Channel.Totaliser.VolumeUnitsB.Value = MeterUnitB;

                    // When DisableB is set, a unidirectional ForwardA sensor is written as
                    // ForwardAForwardB instead of the profile's own type.
                    if ((SelectedSensorProfile.FlowType == FlowSensor.Unidirectional) && (SelectedSensorProfile.SensorType == DigitalSensorType.ForwardA) && DisableB)
                    {
                        Channel.DigitalCommand.SensorType.DigitalSensorType = DigitalSensorType.ForwardAForwardB;
                    }

                    // The SMS message type is fixed for every A-side apply.
                    Channel.Configuration.SMSMessageType.Value = MessageTypeCode.Flow_10bit_report;



                    // Uses the converted factors already stored by ConvertFCALS or by FCALA's
                    // population branch; nothing recomputes them here. The index 3 profile writes
                    // side B's factor. Otherwise unidirectional profiles (TwoFcals) write side B's
                    // factor and all other profiles repeat side A's.
                    Channel.DigitalCommand.FCALA.Value = converted_fcala;
                    if (SelectedSensorProfile.SensorIndex == 3)
                        Channel.DigitalCommand.FCALB.Value = converted_fcalb;
                    else
                        Channel.DigitalCommand.FCALB.Value = Convert.ToSingle(System.Math.Round(TwoFcals ? converted_fcalb : converted_fcala, 3));

                    SetIntervals(SelectedLoggingInterval);
                }
                else //Type B overrides data that the user doesn't have acces to!
                {
                    //If Enabled is false -- unuseable settings should default to A since they can't be edited in the UI (and thus the flow of a label would change...not good)

                    Channel.DigitalCommand.SensorType.DigitalEventsB = SelectedSensorProfile.EventType;

                    if (UnidirectionalA && (SelectedSensorProfile.FlowType == FlowSensor.Unidirectional))
                    {
                        //We are currently configuring type b and sharing the same sensorprofile as type a
                        Channel.DigitalCommand.SensorType.DigitalSensorType = DigitalSensorType.ForwardAForwardB;
                    }
                    // Runs after the block above, so a disabled B side takes precedence: the
                    // sensor type goes back to ForwardA when UnidirectionalA is set, and side B's
                    // events are cleared.
                    if (!IsEnabled)
                    {
                        if (UnidirectionalA)
                        {
                            Channel.DigitalCommand.SensorType.DigitalSensorType = DigitalSensorType.ForwardA;
                        }
                        Channel.DigitalCommand.SensorType.DigitalEventsB = EventType.None;
                    }

                    

                }


            }
            catch (FormatException)
            {
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and swallowed, while a FormatException is swallowed
                // without logging. In both cases fields written before the throw keep their new
                // values.
                Log.Error(TAG, "Error applying configuration options", ex);
            }
        }


        /// <summary>
        /// Converts side A's reading from MeterUnitA into newUnit and sends a new Totaliser command
        /// for this channel number straight to the device. Nothing is sent when MeterUnitA is null
        /// or the conversion fails, and the page's own reading and unit are not changed.
        /// </summary>
        void ConvertMeterReadingForUnit(TotaliserUnit newUnit)
        {
            double val;
            if (MeterUnitA != null && Unit.TryConvertUnits(MeterReadingA, (UnitsEnum)MeterUnitA.Unit, (UnitsEnum)newUnit.Unit, out val))
            {

                var volumeCommand = new Xap.Foundation.Commands.Totaliser(Channel.SubChannelIndex.ChannelNumber);

                // Same whole and fractional split as the apply methods, applied to the converted
                // value.
                var meterValue = (int)val;
                var fractionValue = Math.Abs(val - meterValue);
                volumeCommand.CurrentValueA.Value = meterValue;
                volumeCommand.FractionalA.Value = (float)fractionValue;
                volumeCommand.VolumeUnitsA.Value = newUnit;
                m_device.SendCommand(volumeCommand, CommandFormat.Normal, true);
            }
        }


        /// <summary>
        /// While IsPopulating is set, none of this runs, so selecting a profile then changes no
        /// flags and raises no events.
        /// </summary>
        void OnSelectedSensorProfileChanged(DigitalSensorProfile newProfile, DigitalSensorProfile oldProfile)
        {
            if (!IsPopulating)
            {
                // Bidirectional profiles clear event logging and, on the B page, disable its
                // controls. Other profiles set event logging only for the EventLogging flow type
                // and re-enable the B controls.
                if (newProfile.FlowType == FlowSensor.Bidirectional)
                {
                    IsBidirectional = true;
                    IsEventLogging = false;

                    if (IsTypeB)
                    {
                        DisableControlsB = true;
                    }

                }
                else
                {

                    if (newProfile.FlowType == FlowSensor.EventLogging)
                    {
                        IsEventLogging = true;
                    }
                    else
                    {
                        IsEventLogging = false;
                    }
                    IsBidirectional = false;

                    if (IsTypeB)
                    {
                        DisableControlsB = false;
                    }
                }

                // The data type filter only applies once a profile is selected, so the selector is
                // refreshed after the flags change. The A page then notifies B, and listeners
                // receive the new profile.
                UnitsSelector.RefreshDataTypes();
                NotifyTypeBOfChanges();
                if(NotifySensorProfileUpdaed != null)
                {
                    NotifySensorProfileUpdaed(newProfile);
                }

                OnPropertyChanged(() => ShowTwoMeterReadings);
                OnPropertyChanged(() => IsBidirectional);
                OnPropertyChanged(() => IsNotBidirectional);
            }
        }

        /// <summary>
        /// DisableB raises nothing itself, so callers invoke this after changing it.
        /// </summary>
        public void TriggerDisableB()
        {
            OnPropertyChanged(() => DisableB);
        }

        private DigitalSensorProfile m_SelectedSensorProfile;


        private double m_MeterReadingA;
        private double m_DisplayMeterReadingA;
        private double m_DisplayMeterReadingB;
        private double m_MeterReadingB;
        private ContextCollection<TotaliserUnit> m_AvaliableTotaliserUnits;
        private TotaliserUnit m_MeterUnitA;
        private TotaliserUnit m_MeterUnitB;

        /// <summary>
        /// Filled once in the constructor from CalibrationUnit.AvaliableUnits; the calibration unit
        /// view filters over it.
        /// </summary>
        public ContextCollection<CalibrationUnit> AvaliableCalibrationUnits;
        private CalibrationUnit m_SelectedCalibrationUnit;
        private double m_FCALA;
        private double m_FCALB;
        private bool m_PowerContinuously;
        private bool m_IsBidirectional;
        private bool m_IsEventLogging;
        private DigitalSensorProfile[] m_SensorProfileList;


        /// <summary>
        /// Turns FCALA and FCALB into the factors written to the device. It applies the selected
        /// calibration unit's Convert, then converts from that unit's data unit into the selector's
        /// logging units, then rounds to three places; for example, a result of 0.12349 is stored
        /// as 0.123f. The converted fields are assigned only after all four conversions succeed, so
        /// any exception leaves both as they were.
        /// </summary>
        private void ConvertFCALS()
        {

            // During population the FCALA setter fills converted_fcala itself, so this returns
            // early.
            if (IsPopulating)
                return;

            decimal valA;
            decimal valB;
            try
            {
                valA = SelectedCalibrationUnit.Convert(Convert.ToDecimal(FCALA));
                valB = SelectedCalibrationUnit.Convert(Convert.ToDecimal(FCALB));
                // These lines then convert valA and valB from the calibration data unit to the
                // selected logging units before they reach the converted fields.
                valA = Unit.ConvertUnits(valA, SelectedCalibrationUnit.DataUnit, UnitsSelector.SelectedUnits);
                valB = Unit.ConvertUnits(valB, SelectedCalibrationUnit.DataUnit, UnitsSelector.SelectedUnits);
                converted_fcala = System.Convert.ToSingle(System.Math.Round(valA, 3));
                converted_fcalb = System.Convert.ToSingle(System.Math.Round(valB, 3));
            }
            catch
            { }
        }

        /// <summary>
        /// Reverses ConvertFCALS: reads the factors from the channel's command, converts them from
        /// logging units back to the calibration data unit, rounds to three places and applies the
        /// calibration unit's Inverse. The results go through the FCALA and FCALB setters, so zero
        /// becomes 1.0 and their side effects run; if the second Inverse throws, FCALA has already
        /// been set.
        /// </summary>
        private void ConvertBackFCALS()
        {
            double valA;
            double valB;

            try
            {
                valA = Unit.ConvertUnits((double)Channel.DigitalCommand.FCALA.Value, UnitsSelector.SelectedUnits, SelectedCalibrationUnit.DataUnit);
                valB = Unit.ConvertUnits((double)Channel.DigitalCommand.FCALB.Value, UnitsSelector.SelectedUnits, SelectedCalibrationUnit.DataUnit);
                FCALA =  Convert.ToDouble(SelectedCalibrationUnit.Inverse(Convert.ToDecimal(System.Math.Round(valA, 3))));
                FCALB = Convert.ToDouble(SelectedCalibrationUnit.Inverse(Convert.ToDecimal(System.Math.Round(valB, 3))));
            }
            catch
            { }
        }

        /// <summary>
        /// Only the A page raises NotifyPropertyUpdated; on the B page this does nothing.
        /// </summary>
        protected override void NotifyTypeBOfChanges()
        {
            if (NotifyPropertyUpdated != null && !IsTypeB)
            {
                NotifyPropertyUpdated(this);
            }
        }

        /// <summary>
        /// Only the B page raises NotifyEnableBUpdated, passing its IsEnabled value.
        /// </summary>
        protected override void NotifyA()
        {
            if (NotifyEnableBUpdated != null && IsTypeB)
            {
                NotifyEnableBUpdated(IsEnabled);
            }
        }

        /// <summary>
        /// Base class hook; here it recomputes the converted factors.
        /// </summary>
        protected override void CalculateFCALS()
        {
            ConvertFCALS();
        }

        /// <summary>
        /// Loads the page from the channel's current commands. The order matters: the calibration
        /// unit is chosen before ConvertBackFCALS, which converts through it, and the profile list
        /// is filled last so OnPostPopulate can search it.
        /// </summary>
        protected override void OnPopulate()
        {
            base.OnPopulate();

            // The B page takes its enabled state from the channel's shadow channel instead.
            // Value.Value throws if the stored flag is null.
            this.IsEnabled = Channel.DigitalCommand.Enabled.Value.Value;
            if (this.IsTypeB)
            {
                this.IsEnabled = Channel.ShadowChannel.DigitalCommand.Enabled.Value.Value;
            }

            // The constructor's litres default stays when no calibration unit matches the
            // channel's data type.
            var foudCalitem = AvaliableCalibrationUnits.FirstOrDefault(p => p.DataType == Channel.DigitalCommand.DataTypeEnum.Value);


            if (foudCalitem != null)
            {
                SelectedCalibrationUnit = foudCalitem;
            }

            // Whole and fractional parts are recombined and rounded to three places: 1234 plus
            // 0.5678 gives 1234.568.
            this.MeterReadingA = (float)System.Math.Round(Channel.Totaliser.CurrentValueA.Value + Channel.Totaliser.FractionalA.Value, 3);
            this.MeterReadingB = (float)System.Math.Round(Channel.Totaliser.CurrentValueB.Value + Channel.Totaliser.FractionalB.Value, 3);
            // On a repeated populate where the unit differs, these setters also write TCALA and
            // TCALB from the current FCAL values.
            this.MeterUnitA = Channel.Totaliser.VolumeUnitsA.Value;
            this.MeterUnitB = Channel.Totaliser.VolumeUnitsB.Value;
            ConvertBackFCALS();


            if (!IsTypeB)
            {
                // The A page gets its own copy of the static array, but the profile objects in it
                // are shared with the static table.
                SensorProfileList = FullSensorProfileList.ToArray();

            }
            else
            {
                // The B page offers only unidirectional and event-logging profiles.
                PopulateSensorProfilesForUniDirectionalAndEventLogging();
            }

        }

        /// <summary>
        /// Supplies the device's modem flag; Value.Value throws if HasModem has no value.
        /// </summary>
        private void SetIntervals(
            TimeInterval loggingInterval)
        {
            SetIntervals(Channel, loggingInterval, Device.LoggerInformation.HasModem.Value.Value);
        }

        /// <summary>
        /// The sample and min/max intervals follow the logging interval when it is under one minute
        /// and are otherwise fixed at five minutes: 30 seconds stays 30 seconds, while 15 minutes
        /// gives five minutes. The SMS interval equals the logging interval, or OFF when the logger
        /// has no modem.
        /// </summary>
        public static void SetIntervals(
            DigitalChannel channel, TimeInterval loggingInterval, bool loggerHasModem)
        {
          

            if (loggingInterval.ToTimeSpan().TotalMinutes < 1)
            {

                channel.DigitalCommand.MinMaxSampleInterval.Value =
                    channel.DigitalCommand.SampleInterval.Value = loggingInterval;

            }
            else
            {
                channel.DigitalCommand.MinMaxSampleInterval.Value = channel.DigitalCommand.SampleInterval.Value = TimeInterval.FIVE_MIN;

     
            }

            channel.DigitalCommand.SMSDataInterval.Value = GetSMSDataInterval(loggingInterval);
           
            // Runs after the SMS interval is set, so a logger without a modem always ends with
            // OFF.
            if (!loggerHasModem)
            {
                channel.DigitalCommand.SMSDataInterval.Value = TimeInterval.OFF;
            }

        }

        /// <summary>
        /// Returns the logging interval unchanged; SetIntervals uses it as the SMS data interval.
        /// </summary>
        public static TimeInterval GetSMSDataInterval(TimeInterval loggingInterval)
        {
            return loggingInterval;
        }



        /// <summary>
        /// Selects the profile with the constructor's sensor index from this page's list, searching
        /// the same way on both sides. If that index isn't in the list, bidirectional pages take
        /// the first entry in name order and the others take the index 6 general contact closure
        /// profile. If that is missing too, the setter ignores the null and the previous selection
        /// stays; the base runs after the selection.
        /// </summary>
        protected override void OnPostPopulate()
        {
            if (!IsTypeB)
            {
                SelectedSensorProfile = SensorProfileList.FirstOrDefault(p => p.SensorIndex == m_SensorIndex);
            }
            else
            {
                SelectedSensorProfile = SensorProfileList.FirstOrDefault(p => p.SensorIndex == m_SensorIndex);
            }

            if (SelectedSensorProfile == null)
            {
                SelectedSensorProfile = IsBidirectional ? SensorProfileList.FirstOrDefault() : SensorProfileList.FirstOrDefault(p => p.SensorIndex == 6);
            }

            base.OnPostPopulate();
        }

        /// <summary>
        /// Until a profile is selected, the item's Accepted value is left as it arrived; after
        /// that, only the Pulse and Event data types pass.
        /// </summary>
        private void UnitsSelector_FilterDataTypes(object sender, FilterEventArgs<DataTypeEnum> e)
        {
            if (SelectedSensorProfile != null)
            {
                e.Accepted = e.Item == DataTypeEnum.Pulse || e.Item == DataTypeEnum.Event;
            }
        }

        #region INavigationPage

        public override void OnNavigateTo()
        {
            base.OnNavigateTo();
        }

        #endregion




        private bool m_bDisabled = false;
        private bool m_pageBDisabled = false;
        private bool m_isTypeB = false;
        private XapDevice m_device;
        /// <summary>
        /// Sensor index passed to the constructor; OnPostPopulate selects the profile with this
        /// index.
        /// </summary>
        private int m_SensorIndex;

        /// <summary>
        /// Created on the context's thread in the constructor; null until then, which
        /// RefreshCalibrationUnits checks for.
        /// </summary>
        private CollectionViewSource m_CalibrationUnitsViewSource;

        /// <summary>
        /// Shared by all pages and built once by the static constructor; the constructor and
        /// OnPopulate read it directly.
        /// </summary>
        public static DigitalSensorProfile[] FullSensorProfileList;

        /// <summary>
        /// Rounded, converted factors for sides A and B that the apply methods write to FCALA and
        /// FCALB on the device command. ConvertFCALS sets both, and the FCALA setter also sets side
        /// A's during population.
        /// </summary>
        private float converted_fcala;
        private float converted_fcalb;

        /// <summary>
        /// Static, so one lock serializes profile list building across all pages and the static
        /// table.
        /// </summary>
        private static object DigitalSensorProfileLock;

    }
}
