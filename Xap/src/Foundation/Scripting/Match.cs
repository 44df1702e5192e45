using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Xap.Foundation.Commands;

namespace Xap.Foundation.Scripting
{
    /// <summary>
    /// One entry of a config script: a command line such as &lt;Match Command="#ACC1=1,,1" /&gt;.
    /// Each target whose prefix it names parses it, the same way XapConfig.ApplyCommandString
    /// applies a command string; the values stay as changes.
    /// </summary>
    [Serializable]
    public class Match
    {
        [XmlAttribute]
        public string Command { get; set; }

        public void Apply(IEnumerable<XapCommand> targets)
        {
            foreach (XapCommand target in targets)
            {
                if (target.VerifyPrefix(Command))
                {
                    target.Parse(Command, false);
                }
            }
        }
    }
}
