/*
 * View model behind the interline exception banner. On construction it subscribes to the
 * analyzer's ExpressionEvaluationAnalyzed event and seeds itself from the current analysis. Every
 * analysis updates Result, State, ExceptionType and ErrorMessage, and Dispose unsubscribes.
 * IsVisible follows State, and SkipCommand skips the analyzed statement when it lies inside a
 * block.
 */
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using System.Windows.Input;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    using System;
    using Microsoft.CodeAnalysis.CSharp;

    internal partial class ExceptionPrecognitionViewModel : ObservableObject, IDisposable, IInterlineViewModel
    {
        private readonly ExceptionPrecognitionAnalyzer _precognitionAnalyzer;
        private ImminentExceptionState _state;
        private string _exceptionType;
        private StatementVisualizationResult _result;
        private string _errorMessage;
        /// <summary>
        /// Evaluated exception object from the last imminent analysis, from which ErrorMessage is
        /// read.
        /// </summary>
        private IDataValue exceptionValue;

        public ExceptionPrecognitionViewModel( ExceptionPrecognitionAnalyzer precognitionAnalyzer )
        {
            _precognitionAnalyzer = precognitionAnalyzer;
            _precognitionAnalyzer.ExpressionEvaluationAnalyzed += OnExpressionAnalyzed;
            // Seeding covers banners created after an analysis has already finished; when none is
            // available, the state stays at its defaults until the event arrives.
            var analysisResult = _precognitionAnalyzer.GetCurrentAnalysisOrRequestIfUnavailable();
            if( analysisResult != null )
            {
                Result = analysisResult.Analysis.Result;
                UpdateStateBasedOnAnalysis( analysisResult.Succeeded, analysisResult.Analysis );
            }

            // Skip acts on the statement being visualized. The Result setter calls
            // InvalidateRequerySuggested, so WPF re-evaluates CanExcecuteSkip when the statement
            // changes.
            SkipCommand = new RelayCommand( _ => ExceptionHudUtils.SkipLine( Result.ExpressionBeingVisualized ), CanExcecuteSkip );
        }

        private bool CanExcecuteSkip( object o )
        {
            return this.Result != null && IsInsideBlock( Result.ExpressionBeingVisualized );
        }

        public ICommand SkipCommand { get; set; }

        public ImminentExceptionState State
        {
            get { return _state; }
            private set
            {
                if( value == _state )
                    return;

                _state = value;
                RaisePropertyChanged();
            }
        }

        public string ExceptionType
        {
            get { return _exceptionType; }
            set
            {
                if( value == _exceptionType )
                    return;

                _exceptionType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The analyzer is shared, and its event holds a reference to this view model, so this must
        /// be called to stop updates and release it.
        /// </summary>
        public void Dispose()
        {
            _precognitionAnalyzer.ExpressionEvaluationAnalyzed -= OnExpressionAnalyzed;
        }

        private void OnExpressionAnalyzed( object sender, ExpressionAnalyzedEventArgs<ExceptionPrecognitionAnalysis> e )
        {
            UpdateResultFromAnalysis( e );
        }

        private void UpdateResultFromAnalysis( ExpressionAnalyzedEventArgs<ExceptionPrecognitionAnalysis> e )
        {
            Result = e.Analysis.Result;
            UpdateStateBasedOnAnalysis( e.Succeeded, e.Analysis );
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged();
            }
        }

        public StatementVisualizationResult Result
        {
            get { return _result; }
            set
            {
                // Raises no property change for Result; only a command requery is triggered, so
                // bindings to Skip update.
                if( Equals( value, _result ) )
                    return;

                _result = value;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Syntax kinds for unary plus and minus, prefix increment and decrement, and the ?:
        /// conditional operator, grouped as unsupported.
        /// </summary>
        public static readonly SyntaxKind[] UnsupportedSyntaxKinds =
            new[]
                        {
                            SyntaxKind.UnaryMinusExpression,
                            SyntaxKind.UnaryPlusExpression,
                            SyntaxKind.PreIncrementExpression,
                            SyntaxKind.PreDecrementExpression,
                            SyntaxKind.ConditionalExpression,
                        };

        /// <summary>
        /// Message is read for any imminent analysis, even a failed one; a null Message member
        /// yields an empty string. A failed analysis then forces Unknown and leaves ExceptionType
        /// unchanged.
        /// </summary>
        private void UpdateStateBasedOnAnalysis( bool succeeded, ExceptionPrecognitionAnalysis analysis )
        {
            if( analysis.State == ImminentExceptionState.ExceptionImminent )
            {
                exceptionValue = analysis.ExpressionWithValue.Value;
                var msg = exceptionValue.GetMemberForComparison( "Message" );

                ErrorMessage = msg.IsNull
                    ? String.Empty
                    : msg.ToString();
            }

            if( !succeeded )
            {
                State = ImminentExceptionState.Unknown;
                return;
            }

            State = analysis.State;
            ExceptionType = analysis.ExceptionType;
        }

        public bool IsVisible
        {
            // Computed from State on each read.
            get { return State == ImminentExceptionState.ExceptionImminent; }
        }

        /// <summary>
        /// Fixed layout answers for the interline host: the banner never widens to match the items
        /// below it, and it is centered.
        /// </summary>
        public bool ShouldExpandWidthBasedOnItemsBelowIt
        {
            get { return false; }
        }

        public ExpantionMode ExpantionMode
        {
            get { return ExpantionMode.Center; }
        }
    }
}
