/*
 * Holds a GPS latitude and longitude. isConfident is true whenever Confidence is anything other
 * than the enum's zero value.
 */
using System;
using System.Linq.Expressions;

namespace Valmebex.Data
{
    public class Location
    {
        public float Latitude{ get; set; }       
        public float Longitude { get; set; }
        public GpsConfidence Confidence { get; set; }
        public Boolean isConfident
        {
            get { return Confidence != default(GpsConfidence); }
        }
    }
}
