/*
 * Loads a probe assembly into the process being debugged, at most once per process id, by having
 * the debugger evaluate an Assembly.LoadFrom expression with side effects. The static constructor
 * sets the probe's file name: a default, replaced by the file name of the assembly containing
 * FlowGraph when that can be read. A set of process ids records where the probe is already
 * present. LoadProbe adds to it, and so do module-load events for a module with the probe's name.
 * The set is emptied when the debugger enters design mode. ThrowExceptionIfLoadFailed turns failed
 * evaluations into exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ProbeInjector
    {
        /// <summary>
        /// Set once in the static constructor. It names the file to load and is compared, ignoring
        /// case, with the names of loaded modules.
        /// </summary>
        public static readonly string DebuggerProbeDllName;

        static ProbeInjector()
        {
            DebuggerProbeDllName = "SolvaVex.Debugger.Probe.dll";
            // Any failure while reading the assembly location keeps the default name.
            try
            {
                var fileInfo = new FileInfo(typeof(Visualizer.FluentAnalysis.FlowGraph).Assembly.Location);
                if (fileInfo != null && !string.IsNullOrWhiteSpace(fileInfo.Name))
                {
                    DebuggerProbeDllName = fileInfo.Name;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ids of processes that already hold the probe, either injected here or seen in a
        /// module-load event.
        /// </summary>
        private HashSet<int> _processesAlreadyInjectedTo = new HashSet<int>();
        [ImportingConstructor]
        public ProbeInjector()
        {
            try
            {
                VisualStudioEvents.DebuggerEnterDesignMode += DebuggerEvents_OnEnterDesignMode;
                VisualStudioEvents.ModuleLoadedInDebugger += DebuggerEvents_ModuleLoaded;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        // we need to put the new probe in the debugee before using the flow graph.
        public void LoadProbe()
        {
            // Reads the current process id without null checks, so a debugged process must be
            // current.
            int processID = VisualStudioServices.DteDebugger.CurrentProcess.ProcessID;

            if (_processesAlreadyInjectedTo.Contains(processID))
                return;

            // On one named machine whose solution already references the probe, loading is
            // skipped, but the id is still recorded so the check is not repeated.
            if (!IsUsingSolvaVexDevMachineAndNeedToAvoidLoadingProbe())
            {
                // The probe path is the probe file name inside the directory returned for the
                // assembly of FluentExpressionOrchestrator.
                LoadAssemblyOnDebuggee(Path.Combine(Consts.GetAssemblyPathByType(typeof(FluentExpressionOrchestrator)), DebuggerProbeDllName));
            }
            // The id is added only if the load did not throw, so a failed load is tried again on
            // the next call.
            _processesAlreadyInjectedTo.Add(processID);
        }

        private static bool IsUsingSolvaVexDevMachineAndNeedToAvoidLoadingProbe()
        {
            // Only on one fixed machine name are the open solution's projects searched for a
            // metadata reference whose display text, lowercased, contains debugger.probe.
            if (System.Environment.MachineName == "DEVBOX01.example")
            {
                IRoslynServices roslyn = VisualStudioServices.ComponentModel.GetService<IRoslynServices>();
                var projects = roslyn.GetVisualStudioWorkspace().CurrentSolution.Projects;
                return projects.Any(o => o.MetadataReferences.Any(m => m.Display.ToLower().Contains("debugger.probe")));
            }
            return false;
        }

        private static void LoadAssemblyOnDebuggee(string fullPath)
        {
            // The verbatim @-string in the generated C# keeps the path's backslashes literal when
            // the debugger evaluates it.
            var command =
                $@"global::System.Reflection.Assembly.LoadFrom(@""{fullPath}"");";

            // Evaluated with a 1000 ms timeout, and the result is then checked for failure.
            var result = VisualStudioServices.DteDebugger.EvaluateWithSideEffects(command, 1000);

            ThrowExceptionIfLoadFailed(result);
        }

        private static void ThrowExceptionIfLoadFailed(IDataValue result)
        {
            // The checks run from most to least specific: a timeout first, then a
            // BadImageFormatException result, then any other exception or invalid value, each
            // raising its own exception type.
            if (result is InvalidDataValue invalidDataValue && invalidDataValue.HasTimedOut)
                throw new FuncEvalTimedOutException();

            if (result.GetConcreteType().IsOrDerivesFrom(typeof(BadImageFormatException)))
                throw new BadImageFormatException(
                    $"Unable to load an assembly into the debuggee. The error was: {result}");

            if (result.GetConcreteType().IsOrDerivesFrom(typeof(Exception)) || result is InvalidDataValue)
                throw new SolvaVexException(
                    $"Unable to load an assembly into the debuggee. The error was: {result}");
        }

        /// <summary>
        /// Runs when debugging ends. Emptying the set makes the next session's LoadProbe inject
        /// again.
        /// </summary>
        private void DebuggerEvents_OnEnterDesignMode(object sender, DebugModeChangedEventArgs debuggerEnterModeArgs)
        {
            // only cleaning this is enough because the new process id is also the new hashcode
            _processesAlreadyInjectedTo.Clear();
        }

        /// <summary>
        /// Records a process that loaded a module with the probe's name by other means, so
        /// LoadProbe will not inject into it again. Does nothing when there is no current process.
        /// </summary>
        private void DebuggerEvents_ModuleLoaded(object sender, ModuleLoadedInDebuggerEventArgs args)
        {
            if (string.Equals(args.ModuleName, DebuggerProbeDllName, StringComparison.InvariantCultureIgnoreCase))
            {
                int? currentProcessId = VisualStudioServices.DteDebugger?.CurrentProcess?.ProcessID;
                if (currentProcessId == null)
                    return;

                if (_processesAlreadyInjectedTo.Contains(currentProcessId.Value))
                    return;

                _processesAlreadyInjectedTo.Add(currentProcessId.Value);
            }
        }
    }
}
