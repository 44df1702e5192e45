/*
 * Tests swap the application's remote database adapter for an in-memory one. The class is a
 * RealProxy over IDBAdapter, so every call on the interface lands in Invoke, which picks its
 * answer from the method name and from the objects in Saved. Install writes the proxy into a
 * private static field of Database by reflection and turns remote mode on. Dispose turns remote
 * mode off and clears that field, so a using block limits the fake to one test. Every access to
 * Saved inside Invoke and Functions takes a lock on the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Valmebex.Data;

namespace Xap.Tests.App
{
    /// <summary>
    /// An IDBAdapter that records what is saved; a list asked for holds the saved items of its type,
    /// a site by ID, a function by ID, a site's functions and a function's readings and their dates
    /// come from the saved items (functions saved alone or in a saved site), the version is 3.1,
    /// anything else asked for is empty.
    /// Database.GetNewAdapter hands it out as the remote adapter while Install is in force.
    /// </summary>
    internal sealed class FakeDatabase : RealProxy, IDisposable
    {
        /// <summary>
        /// Tests may seed items here directly. SaveItem appends its first argument and keeps
        /// duplicates, and the insertion order is the order lookups see.
        /// </summary>
        public readonly List<object> Saved = new List<object>();

        /// <summary>
        /// A static field, so SetValue takes a null target. If the field is not found, GetField
        /// returns null and Install fails on SetValue.
        /// </summary>
        private static readonly FieldInfo s_Remote = typeof(Xap.Foundation.Database).GetField("m_RemoteAdapter", BindingFlags.NonPublic | BindingFlags.Static);

        public FakeDatabase() : base(typeof(IDBAdapter))
        {
        }

        public IDBAdapter Adapter
        {
            // The transparent proxy implements IDBAdapter and routes each call through Invoke.
            get { return (IDBAdapter)GetTransparentProxy(); }
        }

        public FakeDatabase Install()
        {
            // The adapter is stored before the remote flag is raised. Dispose undoes the two steps
            // in the reverse order.
            s_Remote.SetValue(null, Adapter);
            Xap.Foundation.Database.UseRemoteDatabase = true;
            return this;
        }

        public void Dispose()
        {
            Xap.Foundation.Database.UseRemoteDatabase = false;
            s_Remote.SetValue(null, null);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // The declared return type drives the fallbacks for methods that are not handled by
            // name.
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object result = null;
            if (call.MethodName == "SaveItem")
            {
                lock (Saved)
                    Saved.Add(call.Args[0]);
                result = true;
            }
            else if (call.MethodName == "GetDatabaseVersion")
                result = new Version(3, 1);
            else if (call.MethodName == "GetSiteFromID")
                lock (Saved)
                    result = Saved.OfType<Site>().FirstOrDefault(s => s.ID == (long)call.Args[0]);
            else if (call.MethodName == "GetLoggingFunction")
                result = Functions().FirstOrDefault(f => f.ID == (long)call.Args[0]);
            else if (call.MethodName == "GetLoggingFunctions" && call.Args[0] is long)
                result = Functions().Where(f => f.ParentSiteID == (long)call.Args[0]).ToList();
            else if (call.MethodName == "GetLoggingFunctions" && call.Args[0] is Site)
            {
                var site = (Site)call.Args[0];
                // Fills the passed site in place rather than returning a list. For example, a
                // saved site with ID 4 gets every known function whose ParentSiteID is 4.
                site.SiteLoggingFunctions = Functions().Where(f => f.ParentSiteID == site.ID).ToList();
                result = true;
            }
            else if (call.MethodName == "GetDataList" || call.MethodName == "GetMinAndMaxDates")
            {
                // Both methods read the readings of the function with the given ID. A null
                // DataList counts as no readings. GetMinAndMaxDates gives null when there are no
                // readings, and otherwise gives the earliest and latest Timestamp.
                var data = Functions().Where(f => f.ID == (long)call.Args[0]).SelectMany(f => f.DataList ?? new List<Data>()).ToList();
                result = call.MethodName == "GetDataList" ? (object)data
                    : data.Count == 0 ? null : new DateRange(data.Min(d => d.Timestamp), data.Max(d => d.Timestamp));
            }
            else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // For any other method returning List<T>, the result is a new list of every saved
                // item that is a T. For example, a List<DView> gets the DViews a test seeded. The
                // list is copied under the lock so the filtering runs outside it.
                var list = (IList)Activator.CreateInstance(returnType);
                object[] saved;
                lock (Saved)
                    saved = Saved.ToArray();
                foreach (var item in saved)
                    if (returnType.GetGenericArguments()[0].IsInstanceOfType(item))
                        list.Add(item);
                result = list;
            }
            else if (returnType.IsValueType && returnType != typeof(void))
                result = Activator.CreateInstance(returnType);
            // Value types other than void get their default value, such as 0 or false, and
            // anything else gets null. No out arguments are returned.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        /// <summary>
        /// Gathers the functions saved on their own together with those inside saved sites.
        /// Distinct, using the type's default equality, drops a function found in both places.
        /// </summary>
        private List<LoggingFunction> Functions()
        {
            lock (Saved)
                return Saved.OfType<LoggingFunction>().Concat(Saved.OfType<Site>().SelectMany(s => s.SiteLoggingFunctions ?? new List<LoggingFunction>()))
                    .Distinct().ToList();
        }
    }
}
