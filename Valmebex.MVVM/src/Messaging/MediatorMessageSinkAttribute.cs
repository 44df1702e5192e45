namespace Valmebex.MVVM.Messaging
{
    using System;

    /// <summary>
    /// Marks a view model method that receives the messages posted under a key. The method takes
    /// no parameter or one; ParameterType, when set, replaces the parameter's own type as the
    /// type of argument the sink receives.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(object key)
        {
            this.Key = key;
        }

        internal object Key { get; private set; }

        public Type ParameterType { get; set; }
    }
}
