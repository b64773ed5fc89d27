// Stand-in for UnityEngine's AndroidJavaObject / AndroidJavaClass (the JNI bridge): calls are dispatched by Java
// class name and method name to the small C# stand-ins in AndroidJavaPlugins.cs and AndroidFramework.cs.
using System;
using System.Collections.Generic;
using UnityEngine.AndroidStandIns;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        static readonly Dictionary<string, Func<JavaStandIn>> classes = new Dictionary<string, Func<JavaStandIn>>
        {
            ["unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate"] = () => new SharedPrefsDelegate(),
            ["unity.pfplugins.com.deviceinfo.DeviceInfoDelegate"] = () => new DeviceInfoDelegate(),
            ["com.unity3d.player.UnityPlayer"] = () => new UnityPlayer(),
            ["android.content.Context"] = () => new AndroidContext(),
        };

        readonly JavaStandIn peer;

        internal AndroidJavaObject(JavaStandIn peer) { this.peer = peer; }
        internal AndroidJavaObject(string className, bool isClass)
        {
            // An unknown class throws a plain Exception with the Java message, where Unity throws
            // AndroidJavaException.
            if (!classes.TryGetValue(className, out var make)) throw new Exception("java.lang.ClassNotFoundException: " + className);
            peer = make();
        }

        public T Call<T>(string methodName, params object[] args) => Convert<T>(peer.Call(methodName, args), methodName);
        public void Call(string methodName, params object[] args) => peer.Call(methodName, args);
        /// <summary>
        /// Static calls reach the same Call as instance calls, so a name answers either way;
        /// Unity's bridge keeps static and instance methods apart.
        /// </summary>
        public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(peer.Call(methodName, args), methodName);
        public void CallStatic(string methodName, params object[] args) => peer.Call(methodName, args);
        public T GetStatic<T>(string fieldName) => Convert<T>(peer.GetStatic(fieldName), fieldName);

        T Convert<T>(object result, string member)
        {
            if (result is JavaStandIn s) result = new AndroidJavaObject(s);
            if (result is T t) return t;
            if (result == null && default(T) == null) return default;
            throw new Exception($"java.lang.NoSuchMethodError: {peer.JavaName}.{member} does not return {typeof(T).Name}");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}

namespace UnityEngine.AndroidStandIns
{
    internal abstract class JavaStandIn
    {
        public abstract string JavaName { get; }
        public virtual object Call(string method, object[] args) =>
            throw new Exception($"java.lang.NoSuchMethodError: no method with name='{method}' in class {JavaName}");
        public virtual object GetStatic(string field) =>
            throw new Exception($"java.lang.NoSuchFieldError: no static field with name='{field}' in class {JavaName}");
    }
}
