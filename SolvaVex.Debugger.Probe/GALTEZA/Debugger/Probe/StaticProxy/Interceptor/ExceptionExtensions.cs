/*
 * Keeps an exception's current stack trace when it is rethrown by writing it into the runtime's
 * private remote trace field.
 */
using System;
using System.Reflection;

namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
	internal static class ExceptionExtensions
	{
		public static Exception PreserveStackTrace(this Exception exception)
		{
			FieldInfo remoteStackTraceString = typeof(Exception).GetField("_remoteStackTraceString", BindingFlags.Instance | BindingFlags.NonPublic);
			// When that field does not exist, the exception is returned unchanged.
			remoteStackTraceString?.SetValue(exception, exception.StackTrace + Environment.NewLine);

			return exception;
		}
	}
}
