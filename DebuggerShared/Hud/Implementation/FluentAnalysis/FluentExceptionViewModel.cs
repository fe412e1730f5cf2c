/*
 * The view model for one flagged fluent part. It derives a short exception type name, the
 * exception message and a will or may occur phrase from that part. It also exposes a command that
 * skips the whole query line.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text.Editor;
using System.Windows.Controls;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using ICSharpCode.AvalonEdit.Document;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    internal partial class FluentExceptionViewModel : ObservableObject, IInterlineViewModel
    {
        private readonly FluentPart _fluentPart;

        private string _exceptionType;
        private string _errorMessage;
        private string _warningMessage;
        private StatementVisualizationResult _result;

        public FluentExceptionViewModel(FluentPart fluentPart)
        {
            _fluentPart = fluentPart;
            if (fluentPart == null) throw new ArgumentNullException();

            if (fluentPart.ExceptionFullName != null)
            {
                // Keeps the last non-blank segment after splitting on dots; for example,
                // "System.InvalidOperationException." gives "InvalidOperationException".
                ExceptionType = fluentPart.ExceptionFullName.Trim().Split('.').Last(s => !string.IsNullOrWhiteSpace(s));
            }

            // This assignment and the next one write the fields directly, so no Set call runs for
            // them during construction.
            _errorMessage = fluentPart.ExceptionMessage;
            // A part whose invocation is known to throw gets " will occur"; any other part gets "
            // may occur". The leading space is part of the value.
            _warningMessage = fluentPart.InvocationThrowException ? " will occur" : " may occur";
            // The command always skips the entire query, not only the failing step, and it is
            // enabled only while CanExcecuteSkip returns true.
            SkipCommand = new DebuggerShared.Helpers.RelayCommand(o => ExceptionHudUtils.SkipLine(fluentPart.EntireLinqQuery), CanExcecuteSkip);
        }

        public string ExceptionType
        {
            get { return _exceptionType; }
            set { Set(ref _exceptionType, value, () => ExceptionType); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(ref _errorMessage, value, () => ErrorMessage); }
        }

        public string WarningMessage
        {
            get { return _warningMessage; }
            set { Set(ref _warningMessage, value, () => WarningMessage); }
        }

        /// <summary>
        /// These layout values are fixed: the adornment is always visible, keeps its own width and
        /// expands only to the right.
        /// </summary>
        public bool IsVisible => true;
        public bool ShouldExpandWidthBasedOnItemsBelowIt => false;
        public ExpantionMode ExpantionMode => ExpantionMode.OnlyRight;
        public ICommand SkipCommand { get; set; }
        private bool CanExcecuteSkip(object o) => Precognition.ExceptionPrecognition.ExceptionPrecognitionViewModel.IsInsideBlock(_fluentPart.EntireLinqQuery);
    }
}
