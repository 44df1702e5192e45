/*
 * Deserialises an XML config script into a ConfigScript and applies its Match entries, in array
 * order, to a set of XapCommand targets. ApplyScript reads the string with DTD processing
 * prohibited and no XML resolver, then hands the result to the private Apply. Apply catches and
 * logs any exception from a single match, so later matches still run. Deserialisation errors that
 * surface as InvalidOperationException are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Valmebex.Utilities;
using Xap.Foundation.Commands;

namespace Xap.Foundation.Scripting
{
    [Serializable]
    public class ConfigScript
    {
        #region Constants
        private const string TAG = "ConfigScript";
        #endregion

        #region Properties

        /// <summary>
        /// Apply treats a null array as nothing to do.
        /// </summary>
        public Match[] Matches { get; set; }


        #endregion

        #region Methods

        /// <summary>
        /// Applies the script to the commands.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="targets">The targets.</param>
        /// <returns></returns>
        public static bool ApplyScript(string script, IEnumerable<XapCommand> targets)
        {
            try 
	        {	        
                using (StringReader sr = new StringReader(script))
                using (XmlReader xr = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    XmlSerializer cnfgScrSerializer = new XmlSerializer(typeof(ConfigScript));
                    ConfigScript cnfgScr = cnfgScrSerializer.Deserialize(xr) as ConfigScript;
                    if (cnfgScr != null)
                        cnfgScr.Apply(targets);
                }
	        }
	        catch (InvalidOperationException ioex)
	        {
                Log.Error(TAG, "Failed to deserialise config script file", ioex);
            }
            
            // This is reached both after a successful apply and after a logged deserialisation
            // error, so the result does not tell them apart.
            return true;
        }

        /// <summary>
        /// Applies the script matches to the targets.
        /// </summary>
        /// <param name="targets">The targets.</param>
        private void Apply(IEnumerable<XapCommand> targets)
        {
            if (this.Matches == null)
                return;
            foreach (Match m in this.Matches)
            {
                try
                {
                    m.Apply(targets);
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, "Error processing match.", ex);
                }
            }
        }

        #endregion
    }
}
