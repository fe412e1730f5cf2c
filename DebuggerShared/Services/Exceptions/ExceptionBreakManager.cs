using System;
using System.ComponentModel.Composition;
using System.Linq;
using EnvDTE90;

namespace DebuggerShared.Services.Exceptions
{
    /// <summary>
    /// Reads and sets whether Visual Studio breaks when CLR exceptions are thrown: all of them, none, or
    /// the exception the debugger is stopped at.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ExceptionBreakManager
    {
        private const string ClrExceptionsGroup = "Common Language Runtime Exceptions";

        private ExceptionBreakState _currentState = ExceptionBreakState.Unknown;

        public event EventHandler CurrentStateChanged = delegate { };

        public ExceptionBreakState CurrentState
        {
            get { return _currentState; }
            set
            {
                var settings = ClrExceptionSettings;
                var breakWhenThrown = value == ExceptionBreakState.BreakOnAll;
                foreach (var setting in settings.Cast<ExceptionSetting>().ToList())
                {
                    settings.SetBreakWhenThrown(breakWhenThrown, setting);
                }
                RefreshCurrentState();
            }
        }

        /// <summary>
        /// Re-reads the state from Visual Studio's exception settings (the user may have changed them).
        /// </summary>
        public void RefreshCurrentState()
        {
            var settings = ClrExceptionSettings.Cast<ExceptionSetting>().ToList();
            var newState = settings.Count == 0 ? ExceptionBreakState.Unknown
                : settings.All(s => s.BreakWhenThrown) ? ExceptionBreakState.BreakOnAll
                : settings.All(s => !s.BreakWhenThrown) ? ExceptionBreakState.BreakOnNone
                : ExceptionBreakState.Inconclusive;
            if (newState == _currentState)
            {
                return;
            }
            _currentState = newState;
            CurrentStateChanged(this, System.EventArgs.Empty);
        }

        public bool GetBreakOnCurrentException()
        {
            var setting = FindExceptionSetting(CurrentExceptionTypeName);
            return setting != null && setting.BreakWhenThrown;
        }

        public void SetBreakOnCurrentException(bool breakWhenThrown)
        {
            var typeName = CurrentExceptionTypeName;
            if (typeName == null)
            {
                return;
            }
            var settings = ClrExceptionSettings;
            var setting = FindExceptionSetting(typeName) ?? settings.NewException(typeName, 0);
            settings.SetBreakWhenThrown(breakWhenThrown, setting);
            RefreshCurrentState();
        }

        private static ExceptionSettings ClrExceptionSettings => ((Debugger3)VisualStudioServices.DteDebugger).ExceptionGroups.Item(ClrExceptionsGroup);

        private static string CurrentExceptionTypeName
        {
            get
            {
                var exception = VisualStudioServices.DteDebugger.GetExpression("$exception", false, 100);
                return exception != null && exception.IsValidValue ? exception.Type : null;
            }
        }

        private static ExceptionSetting FindExceptionSetting(string typeName)
        {
            return typeName == null ? null : ClrExceptionSettings.Cast<ExceptionSetting>().FirstOrDefault(s => s.Name == typeName);
        }
    }
}
