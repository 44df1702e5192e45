namespace Valmebex.Data
{
    internal delegate decimal UnitConversionDelegate(decimal value);

    internal partial class UnitPair
    {
        /// <summary>
        /// A pair whose unit holds factor units per base unit.
        /// </summary>
        internal UnitPair(UnitsEnum unit, decimal factor)
            : this(unit, p => p * factor, p => p / factor)
        {
        }
    }
}
