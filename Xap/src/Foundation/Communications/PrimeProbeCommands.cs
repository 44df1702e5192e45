/*
 * Defines the bit-flag command set for the probe link. Each Commands member holds one distinct
 * bit, from 0x2 up to InheritedCommandsStart at bit 46. PrimeProbeDevice formats these members
 * straight into command text, so each member's name is the exact text sent to the device.
 */
namespace Xap.Foundation.Communications
{
    using System;

    public class PrimeProbeCommands
    {
        /// <summary>
        /// Any covers the low 32 bits. AnyResponse is the same mask without bit 0, which is the bit
        /// InheritedCommandsStart uses here.
        /// </summary>
        [FlagsAttribute]
        public enum LoggerCommandFlags : ulong
        {
            None = 0x0000000000000000,
            InheritedCommandsStart = 0x0000000000000001,
            AnyResponse = 0x00000000FFFFFFFE,
            Any = 0x00000000FFFFFFFF
        }

        [FlagsAttribute]
        public enum Commands : ulong
        {
            /// <summary>
            /// NONE is bit 1, not zero, so it does not stand for an empty set. Renaming any member
            /// changes the command string that PrimeProbeDevice sends.
            /// </summary>
            NONE = 0x0000000000000002,
            MODSV = 0x0000000000000004,
            PDIMV = 0x0000000000000008,
            SIPOS = 0x0000000000000010,
            FRFS1 = 0x0000000000000020,
            CH1PV = 0x0000000000000040,
            CH2PV = 0x0000000000000080,
            FRMUT = 0x0000000000000100,
            FRMUV = 0x0000000000000200,
            EPDEN = 0x0000000000000400,
            EPDCC = 0x0000000000000800,
            SZPCC = 0x0000000000001000,
            SZPCR = 0x0000000000002000,
            CH1PT = 0x0000000000004000,
            CH2PT = 0x0000000000008000,
            MFTCV = 0x0000000000010000,
            MFCUT = 0x0000000000020000,
            ENSST = 0x0000000000040000,
            OUT1F = 0x0000000000080000,
            OUT2F = 0x0000000000100000,
            LLANG = 0x0000000000200000,
            VTTPR = 0x0000000000400000,
            VTPPR = 0x0000000000800000,
            VTTNR = 0x0000000001000000,
            VTPNR = 0x0000000002000000,
            VTDPP = 0x0000000004000000,
            VTMUV = 0x0000000008000000,
            VTMUT = 0x0000000010000000,
            MFSKT = 0x0000000020000000,
            FRVTU = 0x0000000040000000,
            ENSVE = 0x0000000080000000,
            VTTPV = 0x0000000100000000,
            VTPPV = 0x0000000200000000,
            VTTNV = 0x0000000400000000,
            VTPNV = 0x0000000800000000,
            ALARM = 0x0000001000000000,
            ACODE = 0x0000002000000000,
            SRNUM = 0x0000004000000000,
            CFFKP = 0x0000008000000000,
            CFFKI = 0x0000010000000000,
            SMODL = 0x0000020000000000,
            ENSSN = 0x0000040000000000,
            BATTS = 0x0000080000000000,
            MPROF = 0x0000100000000000,
            RSVDM = 0x0000200000000000, 
            /// <summary>
            /// Sits one bit above RSVDM, the highest command bit in this enum.
            /// </summary>
            InheritedCommandsStart = 0x0000400000000000,
        }


    }
}
