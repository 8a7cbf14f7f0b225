// Stand-in for Unity's Android Java bridge (engine; a device API): there is no device here, so every call
// logs and returns the default of its type, or a blank stand-in object where a Java object is asked for.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        T Answer<T>(string what)
        {
            Debug.Log($"Android stand-in: {className}.{what} (no device)");
            return typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject(className + "." + what) : default;
        }
        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName);
        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName);
        public void Call(string methodName, params object[] args) => Answer<object>(methodName);
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName);
        public void CallStatic(string methodName, params object[] args) => Answer<object>(methodName);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
