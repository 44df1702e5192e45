using System;
using System.Collections.Generic;

using Valmebex.Utilities;

namespace Xap.Application.EventArgs
{
    /// <summary>
    /// Event arguments when diaplaying new log
    /// </summary>
    public class DisplayLogEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets or sets the message output provider.
        /// </summary>
        /// <value>The message output provider.</value>
        public IMessageOutputProvider OutputProvider { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public IEnumerable<object> Content { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayLogEventArgs" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="outputProvider">The output provider.</param>
        public DisplayLogEventArgs(string title, IMessageOutputProvider outputProvider)
        {            
            // Content is not set here; callers assign it after construction.
            Title = title;
            OutputProvider = outputProvider;
        }
    }
}
