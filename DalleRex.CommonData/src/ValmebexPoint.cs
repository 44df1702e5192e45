using System;
using System.Collections.Generic;
using DalleRex.CommonLib;
using System.Xml;

namespace DalleRex.CommonData
{
    /// <summary>
    /// This class represents a valmebex point - an x and a y value
    /// However, if the cordinates are not set, then this equals M_NoCordinate
    /// </summary>
    [Serializable]
    public class ValmebexPoint
    {        
        /// <summary>
        /// Holds a coordinate, with -1 on both axes meaning "not set". That value is also a real
        /// coordinate, so a point exactly at -1,-1 reads as unset.
        /// </summary>
        public static string M_ConfigSectionName = "Coordinates";
        private static string M_LatitudeKey = "latitude";
        private static string M_LongitudeKey = "longitude";
        public static double M_NoCordinate = -1;

        /// <summary>
        ///cordinates (x,y) of the point (negative latitudes are south of equator and negative longitude are west)
        /// </summary>
        public double m_x, m_y;

        /// <summary>
        /// The constructor for the valmebex point
        /// Note the points are not set so they are initialised to M_NoCordinate
        /// </summary>
        public ValmebexPoint()
        {
            this.m_x = M_NoCordinate;
            this.m_y = M_NoCordinate;
        }
  
        /// <summary>
        /// The constructor for the valmebex point
        /// Note the cordinates are set in the constructor call
        /// </summary>
        /// <param name="x">the x cordinate </param>
        /// <param name="y">the y cordinate</param>
        public ValmebexPoint(double x, double y)
        {
            this.m_x = x;
            this.m_y = y;
        }

        /// <summary>
        /// Opens and parses the xml data representing the valmebex point
        /// This works only if the point exists in the xml file
        /// </summary>
        /// <param name="xmlDocument">the xml dom document corresponding to the xml file declared on file open</param>
        /// <returns>A valmebex point if the data for one exists in the xml document, or null if it does not exist</returns>
        public static ValmebexPoint OnLoad(XmlDocument xmlDocument)
        {
            // Returns null when the Coordinates section is absent. A section missing either key
            // throws KeyNotFoundException, and badly formed numbers throw FormatException.
            ValmebexPoint ret = null;
            //first load properties from xml node
            Dictionary<string, string> dictionary = PWObject.LoadProperties(xmlDocument, M_ConfigSectionName, true);

            if (dictionary != null) //properties node exist
            {
                ret = new ValmebexPoint();
                ret.m_x = double.Parse(dictionary[M_LatitudeKey], new LanguageConversion().NumberFormat);
                ret.m_y = double.Parse(dictionary[M_LongitudeKey], new LanguageConversion().NumberFormat);
            }

            return ret;
        }

        /// <summary>
        /// Saves the point data to the valmebex xml document
        /// </summary>
        /// <param name="xmlDocument">the document to save data in</param>
        public void OnSave(XmlDocument xmlDocument)
        {       
            //convert valmebex point to dictionary form
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Uses the same number format as OnLoad, so that saved values parse back on any
            // culture.
            dictionary[M_LatitudeKey] = this.m_x.ToString(new LanguageConversion().NumberFormat);
            dictionary[M_LongitudeKey] = this.m_y.ToString(new LanguageConversion().NumberFormat);

            //then save it to file
            PWObject.SaveSiteProperties(xmlDocument, dictionary, M_ConfigSectionName, true);
        }

        /// <summary>
        /// dictionaryfy the valmebex point
        /// </summary>
        /// <returns>A dictionary with the cordinates</returns>
        public Dictionary<string, string> ToProperties()
        {
            // Unlike OnSave, this uses the current culture, so on some cultures the decimal
            // separator is a comma.
            Dictionary<string, string> props = new Dictionary<string, string>();
            props[M_LatitudeKey] = this.m_x.ToString();
            props[M_LongitudeKey] = this.m_y.ToString();

            return props;
        }

        /// <summary>
        /// A word description of the valmebex point, corresponding to the points (x,y)
        /// </summary>
        /// <returns>A word description of the valmebex point</returns>
        public override string ToString()
        {
            // Rounded to 6 decimals for display only; for example 51.1234567 is shown as
            // 51.123457.
            return "(" + Math.Round(this.m_x, 6) + "," + Math.Round(this.m_y, 6) + ")";
        }

    }//end of class ValmebexPoint
}
