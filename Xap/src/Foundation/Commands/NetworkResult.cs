/*
 * NWRES command whose reply carries a test status, start date and start time, followed by any
 * number of network entries. Each entry has three comma parts: name, signal strength and neighbour
 * cells. OnParse fills the three fixed fields through the base parse, then walks the rest of the
 * comma-split reply in steps of three to rebuild Results.
 */
using System;
using System.Collections.Generic;
using Xap.Foundation.Commands.Fields;
using Valmebex.Utilities;

namespace Xap.Foundation.Commands
{   
    /// <summary>
    /// One network entry, kept as the text received with its $0 markers removed.
    /// </summary>
    public class NetworkResult  
    {

        public string NetworkName { get; private set; }
        public string SignalStrength { get; private set; }
        public string NeighbourCells { get; private set; }

        public NetworkResult(string name, string percentage, string cells)
        {
            NetworkName = name;
            SignalStrength = percentage;
            NeighbourCells = cells;
        }
        public override string ToString()
        {
            // Example: name N, strength 70 and cells 3 give "N 70(3)".
            return string.Format("{0} {1}({2})", NetworkName, SignalStrength, NeighbourCells);
        }
    }

    public class NetworkResults : XapCommand
    {
        private const string TAG = "Network Result command";

        public List<NetworkResult> Results { get; private set; }

        public FieldSignalStatus TestStatus { get { return Fields[0] as FieldSignalStatus; } }
        public FieldDateTime StartDate { get { return Fields[1] as FieldDateTime; } }
        public FieldDateTime StartTime { get { return Fields[2] as FieldDateTime; } }

       public NetworkResults(string strSendPrefix = "#", string strReceivePrefix = "d")
            : base("NWRES", strSendPrefix, strReceivePrefix)
        {
            Fields.Add(new FieldSignalStatus());
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));
            Results = new List<NetworkResult>();
       }

        protected override bool OnParse(string strCommand)
        {
            bool bSuccessful = true;

            try
            {
                bSuccessful = base.OnParse(strCommand);

                if (bSuccessful)
                {
                    string[] split = RemovePrefix(strCommand).Split(new char[] { ',' });

                    Results.Clear();
                    // Entries start right after the fixed fields, at index Fields.Count, which is
                    // 3. Example: parts S,D,T,A,60,2 give one result A, 60, 2. A last group with
                    // fewer than three parts makes the indexing throw, which the catch logs as a
                    // failure, leaving Results partly filled.
                    for (int i = Fields.Count; i < split.Length; i += 3)
                    {
                        // Removing $0 turns each empty-value marker into an empty string.
                        Results.Add(new NetworkResult(
                            split[i].Replace("$0", ""),
                            split[i + 1].Replace("$0", ""),
                            split[i + 2].Replace("$0", "")
                            ));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, "Parse failed with");
                Log.Error(TAG, e);
                bSuccessful = false;
            }
            return bSuccessful;
        }

        public override string ToString(CommandFormat format)
        {
            return base.ToString(format);
        }
    }
}
