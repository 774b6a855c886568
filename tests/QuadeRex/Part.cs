using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Tests.QuadeRex
{
    /// <summary>
    /// Test double for any part the program joins through an interface (GUI windows, desktop, reader ...): records
    /// every call, keeps the handlers subscribed to its events so a test can raise them, and answers default values
    /// (another such part for an interface, a finished task) unless told otherwise in Returns.
    /// </summary>
    public class Part : DispatchProxy
    {
        readonly List<(string Name, object[] Args)> _calls = new List<(string, object[])>();
        readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

        public Dictionary<string, object> Returns { get; } = new Dictionary<string, object>();

        public static T Create<T>()
        {
            return DispatchProxy.Create<T, Part>();
        }

        public static Part Of(object part)
        {
            return (Part)part;
        }

        public void Raise(string name, object sender, object args)
        {
            Delegate handlers;
            lock (_calls)
            {
                _events.TryGetValue(name, out handlers);
            }
            handlers?.DynamicInvoke(sender, args);
        }

        public List<object[]> Calls(string name)
        {
            lock (_calls)
            {
                return _calls.Where(c => c.Name == name).Select(c => c.Args).ToList();
            }
        }

        /// <summary>The arguments of the first call of that name that matches, waiting for it up to 10 s.</summary>
        public object[] WaitFor(string name, Func<object[], bool> match = null)
        {
            var limit = DateTime.UtcNow.AddSeconds(10);
            do
            {
                var found = Calls(name).FirstOrDefault(a => match == null || match(a));
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(20);
            } while (DateTime.UtcNow < limit);
            throw new TimeoutException("No call of " + name);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (_calls)
            {
                if (method.Name.StartsWith("add_") && args.Length == 1 && args[0] is Delegate added)
                {
                    _events.TryGetValue(method.Name.Substring(4), out var existing);
                    _events[method.Name.Substring(4)] = Delegate.Combine(existing, added);
                    return null;
                }
                if (method.Name.StartsWith("remove_") && args.Length == 1 && args[0] is Delegate removed)
                {
                    _events.TryGetValue(method.Name.Substring(7), out var existing);
                    _events[method.Name.Substring(7)] = Delegate.Remove(existing, removed);
                    return null;
                }
                _calls.Add((method.Name, args));
                if (Returns.TryGetValue(method.Name, out var value))
                {
                    return value;
                }
                var type = method.ReturnType;
                if (type == typeof(Task))
                {
                    return Task.CompletedTask;
                }
                if (type.IsInterface)
                {
                    return Returns[method.Name] = DispatchProxy.Create(type, typeof(Part));
                }
                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
