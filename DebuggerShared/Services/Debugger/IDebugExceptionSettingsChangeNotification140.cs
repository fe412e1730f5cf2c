/*
 * Declares a COM callback interface, fixed by its GUID and based only on IUnknown, that receives
 * exception-setting changes. Single-setting events pass one EXCEPTION_INFO by reference, while
 * bulk events pass only the category GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Debugger
{
	/// <summary>
	/// Method order defines the COM vtable layout, so members must not be reordered.
	/// </summary>
	[ComImport, Guid("95A6C633-4A5F-46A0-B1A9-85145B163955"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDebugExceptionSettingsChangeNotification140
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnExceptionSettingChanged([In, ComAliasName("AD7InteropA.EXCEPTION_INFO")] ref EXCEPTION_INFO pExceptionInfo);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnExceptionSettingRemoved([In, ComAliasName("AD7InteropA.EXCEPTION_INFO")] ref EXCEPTION_INFO pExceptionInfo);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAllExceptionSettingsChanged([In] ref Guid guidType);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAllExceptionSettingsRemoved([In] ref Guid guidType);
	}
	
}
