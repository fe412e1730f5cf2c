/*
 * Extension methods that turn Visual Studio debugger COM interfaces for processes, programs,
 * threads, stack frames and modules into plain return values and lazy sequences. Most wrappers
 * pass a one-element array or an out parameter and return its first slot. Error handling differs
 * by method: some ignore the HRESULT, some throw through Marshal.ThrowExceptionForHR, and the
 * enumeration helpers end quietly on any failure. GetThreads, GetPrograms, GetModules and
 * GetStackFrames are iterators, so their COM calls run only when the caller iterates, and each
 * iteration starts with a Reset. Remote detection combines the port supplier GUID with the debug
 * server's machine name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Services;
using System.Runtime.InteropServices.ComTypes;
using SolvaVex.Infrastructure.Common.Interop;
using System.Runtime.InteropServices;
using Debug = System.Diagnostics.Debug;

namespace DebuggerShared.Extension_Methods
{
	public static class IVsDebuggerExtensions
	{
		/// <summary>
		/// Gets the specified IDebugProcess2's creation time
		/// </summary>
		public static System.Runtime.InteropServices.ComTypes.FILETIME GetCreationTime(this IDebugProcess2 debugProcess)
		{
			// The COM call fills a caller-supplied array, and PIF_CREATION_TIME asks for that
			// field only.
			PROCESS_INFO[] info = new PROCESS_INFO[1];
			debugProcess.GetInfo(enum_PROCESS_INFO_FIELDS.PIF_CREATION_TIME, info);
			Microsoft.VisualStudio.OLE.Interop.FILETIME fileTime = info[0].CreationTime;
			// The uint halves of the OLE FILETIME become the int halves of the ComTypes FILETIME.
			// In the default unchecked context the cast keeps the 32-bit pattern.
			return new System.Runtime.InteropServices.ComTypes.FILETIME
			{
				dwLowDateTime = (int)fileTime.dwLowDateTime,
				dwHighDateTime = (int)fileTime.dwHighDateTime
			};
		}

		/// <summary>
		/// Gets the physical process ID of the given process.
		/// </summary>
		/// <param name="debugProcess2">Usually retrieved from the debugger</param>
		/// <returns>The physical process ID</returns>
		public static uint GetProcessId(this IDebugProcess2 debugProcess2)
		{
			try
			{
				var pid = new AD_PROCESS_ID[1];
				// A failing HRESULT becomes an exception here, which the catch below logs.
				Marshal.ThrowExceptionForHR(debugProcess2.GetPhysicalProcessId(pid));
				return pid[0].dwProcessId;
			}
			catch (Exception ex)
			{
				// Reading the name is best effort and its failure is swallowed, so the original
				// exception is still logged and then rethrown with "throw;", which keeps its stack
				// trace.
				var fileName = "?UNKNOWN?";
				try
				{
					fileName = debugProcess2.GetFileName();
                }
				catch { }

				var errorMessage =
					$"Could not read ProcessID for process whose name is: {fileName} \nException was: {ex}";
				Logger.SolvaVex.Error(errorMessage, ex);
				throw;
				
			}
		}

		[CanBeNull]
		public static string GetFileName(this IDebugProcess2 debugProcess2)
		{
			// The HRESULT is not checked, so the result is whatever the out parameter holds.
			debugProcess2.GetName(enum_GETNAME_TYPE.GN_BASENAME, out var name);

			return name;
		}

		/// <summary>
		/// <para>If you still have the debug-engine's thread, use <see cref="GetExtendedThreadInfo"/> instead.</para>
		/// <para>Don't use IVsDebugger::GetThreadProperties because that gets data on all threads running with VS debugger, so it takes time</para>
		/// </summary>
		public static uint GetThreadID(this IDebugThread2 vsThread)
		{
			// The HRESULT is not checked here either.
			vsThread.GetThreadId(out var tid);
			return tid;
		}

		public static IDebugProgram2 GetProgram(this IDebugThread2 vsThread)
		{
			vsThread.GetProgram(out var program);
			return program;
		}

		/// <summary>
		/// <para>A wrapper for <see cref="IDebugStackFrame2.GetThread"/> that throws on error(instead of returning the error code).</para>
		/// </summary>
		/// <returns>The thread</returns>
		/// <exception cref="ExternalException">Thrown if unable to get the thread from the given stack frame.<para>E_FAIL (0x80004005) if process has exited</para></exception>
		public static IDebugThread2 GetThread(this IDebugStackFrame2 frame)
		{
			Marshal.ThrowExceptionForHR(frame.GetThread(out var thread));
			return thread;
		}

		public static IEnumerable<IDebugThread2> GetThreads(this IDebugProcess2 process)
		{
			IEnumDebugThreads2 threadsEnum;
			// If EnumThreads or Reset fails, the sequence is simply empty and no exception is
			// raised.
			if (process.EnumThreads(out threadsEnum) != VSConstants.S_OK)
				yield break;

			if (threadsEnum.Reset() != VSConstants.S_OK)
				yield break;

			uint fetched = 0;
			IDebugThread2[] debugThread = new IDebugThread2[1];
			// Threads are fetched one at a time into a single reused buffer, and each item is
			// yielded before the next Next call overwrites it. The loop stops at the first result
			// other than S_OK.
			while (threadsEnum.Next(1, debugThread, ref fetched) == VSConstants.S_OK)
			{
				yield return debugThread[0];
			}
		}

		public static IEnumerable<IDebugProgram2> GetPrograms(this IDebugProcess2 process)
		{
			IEnumDebugPrograms2 programsEnum;
			// Same pattern as GetThreads: a failure gives an empty sequence, and programs come one
			// per Next call.
			if (process.EnumPrograms(out programsEnum) != VSConstants.S_OK)
				yield break;

			if (programsEnum.Reset() != VSConstants.S_OK)
				yield break;

			uint fetched = 0;
			IDebugProgram2[] debugProgram = new IDebugProgram2[1];
			while (programsEnum.Next(1, debugProgram, ref fetched) == VSConstants.S_OK)
			{
				yield return debugProgram[0];
			}
		}

		public static IEnumerable<IDebugModule2> GetModules(this IDebugProgram2 program)
		{
			IEnumDebugModules2 modulesEnum;
			// Same pattern again, applied to the modules of a program.
			if (program.EnumModules(out modulesEnum) != VSConstants.S_OK)
				yield break;

			if (modulesEnum.Reset() != VSConstants.S_OK)
				yield break;

			uint fetched = 0;
			IDebugModule2[] debugModule = new IDebugModule2[1];
			while (modulesEnum.Next(1, debugModule, ref fetched) == VSConstants.S_OK)
			{
				yield return debugModule[0];
			}
		}

		/// <summary>
		/// The port supplier ID is compared with this GUID to decide whether the process uses the
		/// default transport.
		/// </summary>
		static readonly Guid DefaultTransportGuid = new Guid("{708c1eca-ff48-11d2-904f-00c04fa302a1}");

		public static bool IsRemoteProcess(this IDebugProcess2 process)
		{
			var transportGuid = GetTransportGuid(process);
			// A GUID that couldn't be read counts as a non-default transport.
			var isDefaultTransport = transportGuid.HasValue && transportGuid.Equals(DefaultTransportGuid);
			var qualifier = GetTransportQualifier(process);
			// A process is local only when it uses the default transport and its server machine
			// name matches Environment.MachineName, ignoring case. For example, "BUILD01" on
			// machine "build01" is local. Any failed lookup makes the process count as remote.
			return !isDefaultTransport || qualifier == null || !qualifier.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
		}

		[CanBeNull]
		private static string GetTransportQualifier(IDebugProcess2 process)
		{
			IDebugCoreServer2 server;
			// Each failed step returns null, which IsRemoteProcess reads as remote.
			if (HResult.Failed(process.GetServer(out server)))
				return null;

			string machine;
			if (HResult.Failed(server.GetMachineName(out machine)))
				return null;

			return machine;
		}

		private static Guid? GetTransportGuid(IDebugProcess2 process)
		{
			IDebugPort2 port;
			// Walks from the process to its port, then to the port supplier, then to the supplier
			// ID. A failure at any link returns null.
			if (HResult.Failed(process.GetPort(out port)))
				return null;

			IDebugPortSupplier2 portSupplier;
			if (HResult.Failed(port.GetPortSupplier(out portSupplier)))
				return null;

			Guid transportGuid;
			if (HResult.Failed(portSupplier.GetPortSupplierId(out transportGuid)))
				return null;

			return transportGuid;
		}

		public static string GetName(this IDebugStackFrame2 frame)
		{
			frame.GetName(out var name);
			return name;
		}

		public static ulong GetStackPointer(this IDebugStackFrame2 frame)
		{
			// Only the upper bound of the physical stack range is returned, and the lower bound is
			// discarded.
			frame.GetPhysicalStackRange(out var min, out var max);
			return max;
		}

		public static MODULE_INFO GetModuleInfo(this IDebugModule2 module)
		{
			var info = new MODULE_INFO[1];
			// Only the name and symbol-location fields are requested, so the other MODULE_INFO
			// fields aren't filled by this call.
			module.GetInfo(enum_MODULE_INFO_FIELDS.MIF_NAME | enum_MODULE_INFO_FIELDS.MIF_URLSYMBOLLOCATION, info);
			return info[0];
		}

		public static IDebugModule2 GetModule(this IDebugStackFrame2 frame)
		{
			var info = new FRAMEINFO[1];
			// Only the module pointer is requested, with radix 0.
			frame.GetInfo(enum_FRAMEINFO_FLAGS.FIF_DEBUG_MODULEP, 0, info);
			return info[0].m_pModule;
		}

		public static FRAMEINFO GetFrameInfo(this IDebugStackFrame2 frame)
		{
			var info = new FRAMEINFO[1];
			const enum_FRAMEINFO_FLAGS frameFlags =
				enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_LANGUAGE | enum_FRAMEINFO_FLAGS.FIF_MODULE
				| enum_FRAMEINFO_FLAGS.FIF_STACKRANGE | enum_FRAMEINFO_FLAGS.FIF_FRAME | enum_FRAMEINFO_FLAGS.FIF_DEBUG_MODULEP | (enum_FRAMEINFO_FLAGS)0x2B0200;
			frame.GetInfo(frameFlags, 0, info);
			return info[0];
		}

		public class StackFrameInfo
		{
			/// <summary>
			/// Pairs the function name with the frame object, both taken from one FRAMEINFO entry.
			/// </summary>
			public string FunctionName { get; set; }
			public IDebugStackFrame2 DebugStackFrame { get; set; }
		}

		[NotNull]
		public static IEnumerable<StackFrameInfo> GetStackFrames(this IDebugThread2 thread, GetStackFramesFilterOptionEnum filterOption)
		{
			// The base request is the function name and the frame. Each of the two filter options
			// adds one raw flag bit, and any other option adds nothing.
			enum_FRAMEINFO_FLAGS frameFlags = enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_FRAME;
			if (filterOption == GetStackFramesFilterOptionEnum.IncludeHiddenFrames)
			{
				frameFlags |= (enum_FRAMEINFO_FLAGS)0x80000;
			}
			else if (filterOption == GetStackFramesFilterOptionEnum.ExcludeExternalCode)
			{
				frameFlags |= (enum_FRAMEINFO_FLAGS)0x20000000;
			}

			IEnumDebugFrameInfo2 enumDebugFrameInfo2;
			if (thread.EnumFrameInfo(frameFlags, 0, out enumDebugFrameInfo2) != VSConstants.S_OK)
				yield break;

			if (enumDebugFrameInfo2.Reset() != VSConstants.S_OK)
				yield break;

			uint fetched = 0;
			// Frames are fetched in batches of up to 2000 into one buffer, and the fetched entries
			// are yielded after every call. A final partial batch that ends the loop is still
			// yielded, because the loop condition is checked after yielding.
			uint nFrames = 2000;

			FRAMEINFO[] frameInfo = new FRAMEINFO[nFrames];
			bool continueFetching;
			do
			{
				continueFetching = enumDebugFrameInfo2.Next(nFrames, frameInfo, ref fetched) == VSConstants.S_OK;
				for (int i = 0; i < fetched; i++)
				{
					yield return new StackFrameInfo { FunctionName = frameInfo[i].m_bstrFuncName, DebugStackFrame = frameInfo[i].m_pFrame };
				}
			} while (continueFetching);
		}

		public static string GetModulePath(this IDebugModule2 module)
		{
			var modules = new MODULE_INFO[1];
			module.GetInfo(enum_MODULE_INFO_FIELDS.MIF_URL, modules);
			return modules[0].m_bstrUrl;
		}

		public static Version GetVersion(this IDebugModule2 module)
		{
			var modules = new MODULE_INFO[1];
			module.GetInfo(enum_MODULE_INFO_FIELDS.MIF_VERSION, modules);

			const string versionPattern = @"\d+.\d+(.\d+(.\d+)?)?";
			// Takes the first match of major.minor with up to two more parts, so "4.8.4161.0 built
			// by x" gives 4.8.4161.0. A null or unparseable version string gives null.
			Regex versionRegex = new Regex(versionPattern);
			if (modules[0].m_bstrVersion == null)
				return null;
			return Version.TryParse(versionRegex.Match(modules[0].m_bstrVersion).Value, out var version) ? version : null;
		}

		public static bool IsUserCode(this IDebugModule3 module)
		{
			MODULE_INFO[] information = new MODULE_INFO[1];
			if (HResult.Succeeded(module.GetInfo(enum_MODULE_INFO_FIELDS.MIF_FLAGS, information)))
			{
				enum_MODULE_FLAGS flags = information[0].m_dwModuleFlags;
				// Counts as user code only when the module is both unoptimized and has symbols
				// loaded. If GetInfo fails, the result is false.
				return
					flags.HasFlag(enum_MODULE_FLAGS.MODULE_FLAG_UNOPTIMIZED) &&
					flags.HasFlag(enum_MODULE_FLAGS.MODULE_FLAG_SYMBOLS);
			}
			return false;
		}

		public static bool UsesDebugEngine(this IDebugProcess2 process, Guid debugEngineGuid)
		{
			// True if any program in the process reports the given engine GUID, and false when
			// there are no programs. The GetEngineInfo HRESULT is not checked.
			return process.GetPrograms().Any(program2 =>
			{
				string engineName;
				Guid engineGuid;
				program2.GetEngineInfo(out engineName, out engineGuid);
				return engineGuid == debugEngineGuid;
			});
		}

		/// <summary>
		/// <para>Used to determine if the frame has some code mapped to it, meaning as far as VS is concerned, it could possiby be stepped into.</para>
		/// </summary>
		public static bool HasCode(this IDebugStackFrame2 stackFrame)
		{
			IDebugDocumentContext2 context;
			// The test is only whether GetDocumentContext succeeds, and the returned context is
			// discarded.
			return stackFrame.GetDocumentContext(out context).Succeeded();
		}

		/// <summary>This indicates that when debugger code change the expression or breaks, you must call an evaluation (instead of letting the debugger do it) 
		/// to ensure the expression evaluation is correct.
		/// </summary>
		/// <param name="debugPropertyInfo"></param>
		/// <returns>True (HRESULT success), when debugger code change the expression or breaks, you must call an evaluation (instead of letting the debugger do it) 
		/// to ensure the expression evaluation is correct.</returns>
		public static bool IndicateEvalRequired(this DEBUG_PROPERTY_INFO debugPropertyInfo)
		{
			// The single property info is wrapped in a one-element array for the internal debugger
			// call.
			return VisualStudioServices.DebuggerInternal.IndicateEvalRequiresRefresh(new[] { debugPropertyInfo }).Succeeded();
		}
	}
}
