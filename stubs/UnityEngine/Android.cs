// Stand-in for Unity's Java bridge (not Unity): no Java class exists unless the host puts one in
// StandIn.JavaClasses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		static readonly List<string> handles = new List<string> { null };

		/// <summary>A handle for a known class, zero for an unknown one.</summary>
		public static IntPtr FindClass(string name)
		{
			if (!StandIn.JavaClasses.ContainsKey(name))
				return IntPtr.Zero;
			if (!handles.Contains(name))
				handles.Add(name);
			return new IntPtr(handles.IndexOf(name));
		}

		/// <summary>The stand-in's class handles are shared, not counted references, so nothing is freed.</summary>
		public static void DeleteLocalRef(IntPtr obj)
		{
		}
	}

	public class AndroidJavaClass : IDisposable
	{
		readonly Dictionary<string, Func<object[], object>> methods;

		public AndroidJavaClass(string className)
		{
			if (!StandIn.JavaClasses.TryGetValue(className, out methods))
				throw new Exception("java.lang.ClassNotFoundException: " + className);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Func<object[], object> method;
			if (!methods.TryGetValue(methodName, out method))
				throw new Exception("java.lang.NoSuchMethodError: " + methodName);
			return (T)method(args);
		}

		public void Dispose()
		{
		}
	}
}
