using System;

namespace VelsaTra
{
    /// <summary>
    /// The argument of a DebugOutputDelegate call.
    /// </summary>
    public class DebugOutputArgs : EventArgs
    {
    }
}
