// Stand-in for the Unity engine: the bridge to Android's Java classes. There is no Java here: a Java
// class is found only where a stand-in assembly holds a C# class of the same full name, whose public
// static methods take the static calls; any other is never found (AndroidJavaException, as Unity
// throws for a missing class). Objects made otherwise take calls that do nothing.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public void Call(string methodName, params object[] args) { }

		public T Call<T>(string methodName, params object[] args) { return default(T); }

		public virtual void CallStatic(string methodName, params object[] args) { }

		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		readonly Type m_standIn;

		public AndroidJavaClass(string className) : base(className)
		{
			m_standIn = AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => EngineLoop.StandInAssemblies.Contains(a.GetName().Name))
				.Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
			if (m_standIn == null)
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		public override void CallStatic(string methodName, params object[] args)
		{
			MethodInfo method = m_standIn.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
			if (method == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
			method.Invoke(null, args);
		}
	}

	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}
}
