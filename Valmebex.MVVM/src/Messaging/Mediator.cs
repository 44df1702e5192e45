namespace Valmebex.MVVM.Messaging
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    /// <summary>
    /// Passes messages between parts that do not know each other. A message is posted under a
    /// key, a value of some enum type; the key is its value and its type, so two enums' members
    /// with the same number are different keys. A message without argument reaches the key's
    /// sinks that take no parameter; a message with an argument reaches the key's sinks whose
    /// parameter type takes it (a null argument: those that take the posted type). Sinks run on
    /// the posting thread, in the order they were registered.
    /// </summary>
    public static class Mediator
    {
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<object, List<Sink>> s_Sinks = new Dictionary<object, List<Sink>>();

        /// <summary>
        /// Calls the action for each message posted under the key without argument.
        /// </summary>
        public static void Register(object key, Action action)
        {
            Add(key, new Sink(action.Target, null, p => action()));
        }

        /// <summary>
        /// Registers the target's methods marked with [MediatorMessageSink].
        /// </summary>
        internal static void Register(object target)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var method in target.GetType().GetMethods(flags))
            {
                foreach (MediatorMessageSinkAttribute attribute in method.GetCustomAttributes(typeof(MediatorMessageSinkAttribute), true))
                {
                    var parameters = method.GetParameters();
                    var parameterType = attribute.ParameterType ?? (parameters.Length == 0 ? null : parameters[0].ParameterType);
                    var m = method;
                    Add(attribute.Key, new Sink(target, parameterType, p => Invoke(m, target, parameters.Length == 0 ? null : new[] { p })));
                }
            }
        }

        /// <summary>
        /// Drops every sink of the target; it receives nothing from then on, not even from a
        /// message being delivered now.
        /// </summary>
        internal static void Unregister(object target)
        {
            lock (s_Lock)
            {
                foreach (var sinks in s_Sinks.Values)
                {
                    foreach (var sink in sinks.Where(s => ReferenceEquals(s.Target, target)))
                        sink.Removed = true;
                    sinks.RemoveAll(s => s.Removed);
                }
            }
        }

        public static void PostMessage(object key)
        {
            Deliver(key, null, null);
        }

        public static void PostMessage<T>(object key, T argument)
        {
            Deliver(key, typeof(T), argument);
        }

        private static void Deliver(object key, Type postedType, object argument)
        {
            Sink[] sinks;
            lock (s_Lock)
            {
                List<Sink> list;
                if (!s_Sinks.TryGetValue(key, out list))
                    return;
                sinks = list.ToArray();
            }

            foreach (var sink in sinks)
            {
                if (sink.Removed)
                    continue;

                bool takes = postedType == null
                    ? sink.ParameterType == null
                    : sink.ParameterType != null && (argument != null
                        ? sink.ParameterType.IsInstanceOfType(argument)
                        : sink.ParameterType.IsAssignableFrom(postedType));
                if (takes)
                    sink.Callback(argument);
            }
        }

        private static void Add(object key, Sink sink)
        {
            lock (s_Lock)
            {
                List<Sink> list;
                if (!s_Sinks.TryGetValue(key, out list))
                    s_Sinks[key] = list = new List<Sink>();
                list.Add(sink);
            }
        }

        /// <summary>
        /// Calls the sink method, letting its own exception through rather than the reflection
        /// wrapper.
        /// </summary>
        private static void Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private sealed class Sink
        {
            public Sink(object target, Type parameterType, Action<object> callback)
            {
                this.Target = target;
                this.ParameterType = parameterType;
                this.Callback = callback;
            }

            public object Target { get; private set; }

            /// <summary>
            /// The type of argument the sink takes; null when it takes none.
            /// </summary>
            public Type ParameterType { get; private set; }

            public Action<object> Callback { get; private set; }

            public volatile bool Removed;
        }
    }
}
