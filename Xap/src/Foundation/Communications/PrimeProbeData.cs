/*
 * Holds one snapshot of probe settings: pipe size and units, flow units, frequency and velocity,
 * the two output functions, pulse and cut-off values, factors, mode and flags. The constructor
 * fills it once. Get-only properties expose it, so an instance cannot change after creation. Every
 * value is stored exactly as passed, with no conversion between the pipe and flow units.
 */
using Valmebex.Data;
using Xap.Application.ViewModels;
using static Xap.Application.ViewModels.InsertionPoint;
using static Xap.Application.ViewModels.Mode;
using static Xap.Application.ViewModels.Output;

namespace Xap.Foundation.Communications
{
		/// <summary>
		/// Provides data to the operation being called
		/// </summary>
		public class PrimeProbeData
		{
				private string m_VersionNumber;
				private double m_pipeDiameter;
				private UnitsEnum m_pipeUnits;
				private InsertionEnum m_insertionPoint;
				private ModeEnum m_mode;
				private int m_MaximumFrequency;				
				private double m_velocity;
				private UnitsEnum m_flowunits;
				private OutputEnum m_output1;
				private OutputEnum m_output2;
				/// <summary>
				/// Kept as the caller's text; nothing here parses or range-checks it.
				/// </summary>
				private string m_pulseDuration;
				private double m_ZeroCutOff;
				private bool m_EmptyPipeDetection;
				private bool m_EnergySavingMode;
				private double m_InsertionFactor;
				private double m_ProfilingFactor;
				private int m_SkipThreshold;
				private double m_TimeConstant;
				/// <summary>
				/// Starts false, but the constructor always overwrites it with the ResetTotalisers
				/// argument, which itself defaults to false.
				/// </summary>
				private bool m_ResetTotalisers = false;

        public double PipeDiameter { get { return m_pipeDiameter; } }
			
				public UnitsEnum PipeUnits { get { return m_pipeUnits; } }

				public InsertionEnum InsertionPoint { get { return m_insertionPoint; } }

				public ModeEnum Mode { get { return m_mode; } }

				public int MaximumFrequency { get { return m_MaximumFrequency; } }

				public double Velocity { get { return m_velocity; } }

				public UnitsEnum FlowUnits { get { return m_flowunits; } }

				/// <summary>
				/// Output1Function and Output2Function return the output1 and output2 constructor
				/// arguments respectively.
				/// </summary>
				public OutputEnum Output1Function { get { return m_output1; } }

				public OutputEnum Output2Function { get { return m_output2; } }

				public string PulseDuration { get { return m_pulseDuration; } }

				public double ZeroCutOff { get { return m_ZeroCutOff; } }

				public bool EnergySavingMode{ get { return m_EnergySavingMode; } }

				public bool EmptyPipeDetection { get { return m_EmptyPipeDetection; } }

				public double InsertionFactor { get { return m_InsertionFactor; } }

				public double ProfilingFactor { get { return m_ProfilingFactor; } }

				public string VersionNumber { get { return m_VersionNumber; } }

				public int SkipThreshold { get { return m_SkipThreshold; } }

				public double TimeConstant { get { return m_TimeConstant; } }
				public bool ResetTotalisers { get { return m_ResetTotalisers; } }
				
				/// <summary>
				/// Parameter order differs from field order; pipe units come after velocity, and
				/// mode, the reset flag and the insertion point come last.
				/// </summary>
				public PrimeProbeData(
						string versionNumber,
						double pipe_diameter,						
						UnitsEnum flowUnits,						
						int maxFrequency,						
						double Velocity,												
						UnitsEnum PipeUnits,
						OutputEnum output1,
						OutputEnum output2,
						string pulseDuration,
						double ZeroCutOff,
						bool EnergySavingMode,
						bool EmptyPipeDetection,						
						double InsertionFactor,
						double ProfilingFactor,
						int SkipThreshold,
						double TimeConstant,
						ModeEnum mode, 
						bool ResetTotalisers = false,
						InsertionEnum insertionPoint = InsertionEnum.CenterLine)
				{
						// There are no range or null checks. A null version number or pulse
						// duration, or a zero or negative diameter, reaches the properties
						// unchanged.
						m_pipeDiameter = pipe_diameter;
						// Callers that omit the final argument get InsertionEnum.CenterLine.
						m_insertionPoint = insertionPoint;
						m_pipeUnits = PipeUnits;
						m_MaximumFrequency = maxFrequency;						
						m_velocity = Velocity;
						m_pipeUnits = PipeUnits;						
						m_flowunits = flowUnits;
						m_output1 = output1;
						m_output2 = output2;
						m_pulseDuration = pulseDuration;
						m_ZeroCutOff = ZeroCutOff;
						m_EmptyPipeDetection = EmptyPipeDetection;
						m_EnergySavingMode = EnergySavingMode;
						m_InsertionFactor = InsertionFactor;
						m_ProfilingFactor = ProfilingFactor;
						m_VersionNumber = versionNumber;
						m_SkipThreshold = SkipThreshold;
						m_TimeConstant = TimeConstant;
						// Mode is the last required parameter, so it must be given even when both
						// trailing defaults are used.
						m_mode = mode;
						m_ResetTotalisers = ResetTotalisers;
				}
		}
}
