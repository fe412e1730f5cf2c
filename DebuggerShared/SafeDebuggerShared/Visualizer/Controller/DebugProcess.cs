/*
 * Wraps a debug-engine process and answers questions about it. The remote flag is read once at
 * construction. The mscorlib module and the phone SDK are looked up lazily on first access and
 * then cached, null included. Modules flattens the modules of all programs, and each access
 * queries the process again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller.ModuleResolver;

namespace SafeDebuggerShared.Visualizer.Controller {
	public class DebugProcess {
		private readonly IDebugProcess2 _process;
		private readonly bool _isRemoteProcess;
		private readonly Lazy<IDebugModule2> _mscorlibModule;
		private readonly Lazy<WindowsPhoneSdk> _windowsPhoneSdk;

		public DebugProcess(IDebugProcess2 process) {
			_process = process;
			_isRemoteProcess = process.IsRemoteProcess ();
			// The Lazy<T>(Func<T>) constructor is thread-safe, so GetMscorlibModule runs at most
			// once even when accessed from several threads.
			_mscorlibModule = new Lazy<IDebugModule2> (GetMscorlibModule);
			_windowsPhoneSdk = new Lazy<WindowsPhoneSdk> (() => WindowsPhoneSDKAnalysis.GetWindowsPhoneSdk (this));
		}

		public int ProcessId {
			get {
				return (int)_process.GetProcessId ();
			}
		}

		public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime {
			get {
				return _process.GetCreationTime ();
			}
		}

		public IEnumerable<IDebugProgram2> Programs {
			get { return _process.GetPrograms (); }
		}

		public IEnumerable<IDebugModule2> Modules {
			get {
				return Programs.SelectMany (program => program.GetModules (), (program, module) => module);
			}
		}

		public IDebugModule2 MscorlibModule { get { return _mscorlibModule.Value; } }

		public IEnumerable<IDebugThread2> Threads {
			get { return _process.GetThreads (); }
		}

	    public bool UsesDebugEngine(Guid debugEngineGuid) {
			return _process.UsesDebugEngine (debugEngineGuid);
	    }

		public bool IsRemoteProcess {
			get { return _isRemoteProcess; }
		}

		public bool IsCrashDump {
			// A process id of 0 is what classifies the process as a crash dump.
			get { return ProcessId == 0; }
		}

		public bool HasMscorlibV4() {
			if (MscorlibModule == null)
				return false;
			var version = MscorlibModule.GetVersion ();
			return version != null && version.Major >= 4;
		}

		public WindowsPhoneSdk WindowsPhoneSdkVersion { get { return _windowsPhoneSdk.Value; } }

		private IDebugModule2 GetMscorlibModule() {
			// This is an exact, case-sensitive comparison of the file name only, so the directory
			// is ignored.
			return Modules.FirstOrDefault (m => System.IO.Path.GetFileName (m.GetModulePath ()) == "mscorlib.dll");
		}

		private IEnumerable<string> GetModules(IWindowsPhoneReferenceAssembliesProvider assembliesProvider,
			WindowsPhoneSdkWinmdFinder winmdFinder) {
			// With an unknown SDK, the paths of the process's loaded modules are returned.
			// Otherwise the result is every dll in the SDK folder plus the phone winmd. Errors and
			// a missing folder yield an empty sequence.
			var sdk = WindowsPhoneSdkVersion;
			if (sdk == WindowsPhoneSdk.Unknown)
				return Modules.Select (m => m.GetModulePath ());
			DirectoryInfo dir;
			if (!assembliesProvider.TryGetWindowsPhoneSdkLocation(sdk, out dir))
				return Enumerable.Empty<string> ();
			try {
				var assemblies = from f in dir.EnumerateFiles ("*.dll") select f.FullName;
				var refNeeded = winmdFinder.GetPhoneWinmdFile (sdk);
				return assemblies.Append (refNeeded);
			} catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI ("Failed to get phone .net framework files", e);
				return Enumerable.Empty<string> ();
			}
		}

		internal bool IsUsingUnsupportedDebugEngine() {
			// True if the process uses any of the four engine GUIDs listed below.
			return _unsupportedEngines.Any (UsesDebugEngine);
		}

		static readonly Guid XamarinMonoAndroid = new Guid("{68d63d20-f283-4284-b30c-eb76ea48653a}");
		static readonly Guid XamarinMonoTouch = new Guid("{5f597db8-d931-4dab-b818-73ecdd5344e8}");

		static readonly Guid UnityVs = new Guid("{ddaf4d4f-892e-4c3e-ba05-bf5c49bc77fe}");
		static readonly Guid UnityVs2 = new Guid("{f18a0491-a310-4822-b12f-12cc30404eec}");

		static readonly Guid[] _unsupportedEngines = new Guid[] { XamarinMonoAndroid, XamarinMonoTouch, UnityVs, UnityVs2 };
	}
}
