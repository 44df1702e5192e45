/*
 * Exception for a pair of units that cannot be converted; it keeps both units and names them in
 * its message.
 */
using System;
using Valmebex.Data;

namespace Valmebex.Data
{
    public class UnitConversionException : Exception
    {
        public UnitsEnum From { get; private set; }
        public UnitsEnum To { get; private set; }

        public UnitConversionException(UnitsEnum from, UnitsEnum to) : base(string.Format("Cannot convert from {0} to {1}.", from, to))
        {
            this.From = from;
            this.To = to;
        }
    }

}
