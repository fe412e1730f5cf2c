/*
 * Declares the COM interface for subscribing to exception-setting events. A sink implementing
 * IDebugExceptionSettingsChangeNotification140 is passed to Advise to start receiving callbacks
 * and to Unadvise to stop.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DebuggerShared.Services.Debugger
{
	[ComImport, Guid("73EA578A-D148-4B71-B894-58FC82451450"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDebugExceptionSettingsManager140 // No base
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AdviseExceptionSettingsEvents([In, MarshalAs(UnmanagedType.Interface)] IDebugExceptionSettingsChangeNotification140 pEventSink);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void UnadviseExceptionSettingsEvents([In, MarshalAs(UnmanagedType.Interface)] IDebugExceptionSettingsChangeNotification140 pEventSink);
	}
}
