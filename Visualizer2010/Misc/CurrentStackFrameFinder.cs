/*
 * Exposes the debugger's current and top-most stack frames through both the VS SDK debug
 * interfaces and the DTE automation model. Start must run first: it captures the internal debugger
 * adapter and the DTE debugger and only then sets the active flag. Until Start has run,
 * CurrentDteFrame and TopMostVsSdkFrame throw. COM errors while reading those two frames are
 * logged as warnings and returned as null.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using EnvDTE;
using EnvDTE90a;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common.Services;
using Debugger4 = EnvDTE90a.Debugger4;

namespace Visualizer2010.Misc
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(SafeDebuggerShared.Visualizer.Controller.ICurrentStackFrameFinder))]
    class CurrentStackFrameFinder :
        // ReSharper disable once RedundantNameQualifier
        SafeDebuggerShared.Visualizer.Controller.ICurrentStackFrameFinder,
        IStartable
    {

        /// <summary>
        /// Set only after both debugger references have been obtained in Start.
        /// </summary>
        private bool _active;
        private IDebuggerInternalAdapter _debugger;
        private Debugger4 _dteDebugger;

        public CurrentStackFrameFinder()
        {
        }

        /// <summary>
        /// This implementation always reports false.
        /// </summary>
        public bool CanWaitForIdle => false;

        // ReSharper disable once RedundantNameQualifier
        public IDebugStackFrame2 CurrentVsSdkFrame
        {
            // Reads and writes pass straight to the internal debugger adapter captured in Start.
            get { return _debugger.CurrentStackFrame; }
            set { _debugger.CurrentStackFrame = value; }
        }

        public StackFrame CurrentDteFrame
        {
            get
            {
                if (!_active)
                    throw new ApplicationException("Try to call CurrentStackFrameFinder before it initialized");
                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    return _dteDebugger.CurrentStackFrame; 
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    Logger.SolvaVex.Warn("An error occured while trying to get the current stack frame: ", e);
                }

                // Reached after a COMException, so the caller gets null instead of an exception.
                return null;
            }
            // Setting this changes the DTE debugger's current frame.
            set { _dteDebugger.CurrentStackFrame = value; }
        }

        // ReSharper disable once RedundantNameQualifier
        public IDebugStackFrame2 TopMostVsSdkFrame
        {
            get
            {
                if (!_active)
                    throw new ApplicationException("Try to call CurrentStackFrameFinder before it initialized");
                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    return _debugger.TopMostStackFrame;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    Logger.SolvaVex.Warn("An error occured while trying to get the top-most stack frame: ", e);
                }
                // Reached after a COMException from the adapter, so the caller gets null.
                return null;
            }
        }

        public void Start()
        {
            try
            {
                _debugger = VisualStudioServices.DebuggerInternal;
                _dteDebugger = VisualStudioServices.DteDebugger;
            }
            catch (Exception e)
            {
                // Any failure is wrapped as a critical load failure, logged and rethrown, so
                // _active stays false and the guarded getters keep throwing.
                var exception = new SolvaVexCriticalLoadFailureException(e);
                ErrorNotificationLogger.LogException(exception);
                throw exception;
            }
            // Placed after the try so it is reached only when both lookups succeeded.
            _active = true;
        }

        
    }
}
