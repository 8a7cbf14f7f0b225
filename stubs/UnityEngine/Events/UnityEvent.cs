// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime and persistent listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // An Inspector-wired call: a target Object, a method name and the argument set in the Inspector, if any (copied by Instantiate, target remapped).
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NoCopy] readonly List<Delegate> calls = new List<Delegate>();
        [SerializeField] PersistentCall[] persistentCalls = new PersistentCall[0];

        /// <summary>Stand-in only: wires a call as the Inspector does (public or private method, no argument, the event's or one set in the Inspector).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            persistentCalls = persistentCalls.Append(new PersistentCall { target = target, methodName = methodName, argument = argument }).ToArray();
        public void RemoveAllListeners() => calls.Clear();
        protected void AddCall(Delegate call) { if (call != null) calls.Add(call); }
        protected void RemoveCall(Delegate call) => calls.Remove(call);

        // Persistent calls first, then runtime listeners (a snapshot, as Unity does); a throwing listener is logged and the rest run.
        protected void Run(Action<Delegate> invoke, params object[] args)
        {
            foreach (var p in persistentCalls.ToArray())
            {
                if (!p.target || string.IsNullOrEmpty(p.methodName)) continue;
                var a = p.argument != null ? new[] { p.argument } : args;
                var m = FindMethod(p.target.GetType(), p.methodName, a);
                if (m == null) { Debug.LogError($"Missing method {p.methodName} on {p.target}"); continue; }
                PlayerLoop.Guard(() => m.Invoke(p.target, m.GetParameters().Length == 0 ? null : a));
            }
            foreach (var call in calls.ToArray()) PlayerLoop.Guard(() => invoke(call));
        }

        static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            for (var t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == args.Length && ps.Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok)))
                        return m;
                }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => Run(c => ((UnityAction)c)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => Run(c => ((UnityAction<T0>)c)(arg0), arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Run(c => ((UnityAction<T0, T1, T2>)c)(arg0, arg1, arg2), arg0, arg1, arg2);
    }
}
