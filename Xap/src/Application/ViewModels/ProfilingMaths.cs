/*
 * Computes the insertion factor (GetFi) and the profile factor (GetFp) from a whole-millimetre
 * pipe diameter and an insertion position, each rounded to four decimal places.
 * PrimeProbe2ViewModel creates one instance per recalculation and reads both results.
 */
using System;


namespace Xap.Application.ViewModels
{
    public  class ProfilingMaths
    {
        // computed values
        // fpCenterLine     0.8033  
        // fpPower          0.0107   
        // fiCenterLine     38            
        // fi_1209          12.09
        // fi_13042         1.3042    
        private const double FpCentreLine = 0.8033000230789185;
        private const double FpPower = 0.010700000450015068;
        private const double FiCentreLine = 38.0;
        private const double Fi_1209 = 12.09000015258789;
        private const double Fi_13042 = 1.3042000532150269;
        private const int decimalPlaces = 4;

        public ProfilingMaths(int pipediameter, InsertionPoint.InsertionEnum insertionposition)
        {
            m_PipeDiameter = pipediameter;
            m_InsertionPosition = insertionposition;
        }

        /// <summary>
        /// Only CenterLine gets a diameter-dependent value, FpCentreLine times D to the power
        /// FpPower; other positions give 1.0. For D = 100, 100^0.0107 is about 1.0505, and times
        /// 0.8033 that gives 0.8439.
        /// </summary>
        public double GetFp()
        {
            double returnValue = 1.0;
            if (m_InsertionPosition == InsertionPoint.InsertionEnum.CenterLine)
            {
                returnValue = FpCentreLine * Math.Pow(m_PipeDiameter, FpPower);
            }

            // Round the value
            return Math.Round(returnValue, decimalPlaces);
        }

        /// <summary>
        /// m_PipeDiameter is an int, but every division has a double operand, so nothing truncates.
        /// For D = 100, CenterLine gives 1 / (1 − 38 / 314.16) = 1.1376, OneEigth gives 1 + 0.1209
        /// + 0.1304 = 1.2513, and SevenEights gives 1 + 0.1209 − 0.1304 = 0.9905.
        /// </summary>
        public double GetFi()
        {
            double returnValue = 1.0;
            switch (m_InsertionPosition)
            {
                case InsertionPoint.InsertionEnum.OneEigth:
                    {
                        returnValue = (1.0 + (Fi_1209 / m_PipeDiameter) + (Fi_13042 / Math.Sqrt(m_PipeDiameter)));
                    }
                    break;
                case InsertionPoint.InsertionEnum.CenterLine:
                    {
                        returnValue = (1 / (1 - FiCentreLine / (Math.PI * m_PipeDiameter)));
                    }
                    break;
                case InsertionPoint.InsertionEnum.SevenEights:
                    {
                        returnValue = (1.0 + (Fi_1209 / m_PipeDiameter) - (Fi_13042 / Math.Sqrt(m_PipeDiameter)));
                    }
                    break;
            }


            // Round the value
            return Math.Round(returnValue, decimalPlaces);
        }

        private int m_PipeDiameter;
        private InsertionPoint.InsertionEnum m_InsertionPosition;

    }
}
