/*
 * Holds the state behind a foreach annotation. After each evaluation it stores the loop variable's
 * value, asks ForeseeManager which iteration the loop is on, and exposes that as an "n/total" text
 * plus button visibility, enablement and tooltip. Those computed properties all read Result, which
 * raises no change event, so OnEvaluated raises their notifications after replacing it. The
 * command opens the ForEach tool window with data copied from Result and the collection, and wires
 * a shared handler for Load All.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;

using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ToolWindows;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.Foresee;
using DebuggerShared.Visualizer.ForEach;
using DebuggerShared.Visualizer.ForEach.Control;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using ProfilingServerShared;

namespace DebuggerShared.Hud.Implementation.Identifier.Foresee
{

    /// <summary>
    /// Iteration data for one foreach loop; a negative CurrIteration or TotalIterations is
    /// displayed as "??".
    /// </summary>
    public class ForeseeResult
    {
        public int CurrIteration { get; set; }
        public int TotalIterations { get; set; }
        public ForeseeAnalisysResult Result { get; set; }
        public bool IsArray { get; set; }
    }

    internal class ForeseeAnnotationViewModel : IdentifierAnnotationViewModel, IInterlineViewModel
    {
        private readonly ForeseeManager _forseeManager;
        private readonly ForEachStatementSyntax _stmt;
        private string _objectValue;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        public ForeseeAnnotationViewModel(IEnumerable<IStarsChangedObserver> starsChangedObservers, ForeseeManager foreseeManager,
             ExpressionValuesObtainerFactory valuesObtainerFactory, SideEffectAnalyzer sideEffectAnalyzer, ForEachStatementSyntax expression, string identifier)
            : base(expression.SyntaxTree.FilePath, starsChangedObservers, valuesObtainerFactory, identifier)
        {
            _sideEffectAnalyzer = sideEffectAnalyzer;
            _forseeManager = foreseeManager;
            _stmt = expression;

        }
        public override ExpressionViewModelType ViewModelType
        {
            get
            {
                return ExpressionViewModelType.ForeseeAnnotation;
            }
        }

        protected override SolvaVexContext GetContext()
        {
            return SolvaVexContext.Foresee;
        }
        /// <summary>
        /// Tooltip text for each analysis outcome; an outcome with no entry yields an empty
        /// tooltip.
        /// </summary>
        private static readonly Dictionary<ForeseeAnalisysResult, string> ResultsMapping = new Dictionary<ForeseeAnalisysResult, string>
        {
            { ForeseeAnalisysResult.EnumerableTypeNotSupported, "The collection type is not supported"},
            { ForeseeAnalisysResult.Procces64BitNotSupported, "Foresee cannot determine iteration number in 64 bit applications"},
            { ForeseeAnalisysResult.Success, "See current iteration within the collection"}
        };

        protected override void OnEvaluated(ExpressionValuesObtainedArgs e)
        {
            try
            {
                // An InvalidDataValue keeps the previous ExpressionWithValue; any other value
                // replaces it.
                if (!(e.ExpressionWithValues.SingleOrDefault().Value is InvalidDataValue))
                {
                    ExpressionWithValue = e.ExpressionWithValues.Single();
                }
                ForeseeResult result;
                // The manager fills result through the out parameter, and the four notifications
                // that follow refresh bindings to the properties computed from Result.
                _forseeManager.GetIteration(_stmt, out result);
                Result = result;
                RaisePropertyChanged(() => IterationText);
                RaisePropertyChanged(() => IsForeseeButtonEnabled);
                RaisePropertyChanged(() => ForeseeButtonDisabledToolTip);
                RaisePropertyChanged(()=>IsForeseeButtonVisible);
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to Foresee",ex);
            }
        }



        public ForeseeResult Result { get; set; }

        public string ObjectValue
        {
            get { return _objectValue; }
            set { Set(ref _objectValue, value); }
        }

        public string IterationText
        {
            // CurrIteration 3 and TotalIterations 10 give "3/10"; CurrIteration -1 gives "??/10";
            // a null Result gives "??/??".
            get { return $"{(Result == null || Result.CurrIteration < 0 ? "??" : Result.CurrIteration.ToString())}/{(Result == null || Result.TotalIterations < 0 ? "??" : Result.TotalIterations.ToString())}"; }
        }

        private ICommand _showToolWindowCommand;

        public ICommand ShowToolWindowCommand
        {
            // Created on first access and reused. Each run copies the current Result into a new
            // ForeachStatementData, so the window shows the iteration known at click time.
            get { return _showToolWindowCommand ?? (_showToolWindowCommand = new RelayCommand(_ =>
            {
                var window = ToolWindowFactory.GetToolWindow<ForEachControl>();
                var forEachStatementData = new ForeachStatementData(_sideEffectAnalyzer, _stmt, _forseeManager.CodeFileName)
                {
                    CollectionBeingIterated = _forseeManager.GetCollection(_stmt),
                    CurrentIteration = Result.CurrIteration,
                    TotalIterations = (uint)Result.TotalIterations,
                    IsArray = Result.IsArray
                };
                window.ContentControl.AssociateWith(forEachStatementData);
                // Removing before adding keeps at most one subscription of this static handler on
                // the control, however often the command runs.
                window.ContentControl.OnLoadAllItemsRequest -= OnLoadAllItemsRequest;
                window.ContentControl.OnLoadAllItemsRequest += OnLoadAllItemsRequest;
                window.WindowFrame.ShowNoActivate();
            })); }
        }

        /// <summary>Load All: loads the whole collection (the user accepts its side effects) and shows it.</summary>
        private static void OnLoadAllItemsRequest(object sender, System.EventArgs e)
        {
            // The handler is static and works only through the sender, so it serves whichever
            // ForEachControl raised the event, using the debugger's current break state.
            var control = (ForEachControl)sender;
            var breakState = VisualStudioServices.ComponentModel.GetService<SafeDebuggerShared.Visualizer.Controller.DebugController>().BreakStateData;
            control.ForeachData.LoadAllItemsIfPossible(true, breakState);
            // Re-associating the control with its own data after loading is the "shows it" step of
            // Load All.
            control.AssociateWith(control.ForeachData);
        }

        public bool IsForeseeButtonVisible {
            get
            {
                // Hidden until a first evaluation sets Result, and for the
                // VisualStudio2010And2012And2015NotSupported outcome; visible for every other
                // outcome.
                return Result != null && Result.Result != ForeseeAnalisysResult.VisualStudio2010And2012And2015NotSupported;
            }
        }
        public bool IsForeseeButtonEnabled
        {
            get
            {
                // Enabled only for Success, so an unsupported collection type or a 64-bit process
                // leaves the button visible but disabled, with the tooltip below.
                return Result != null && Result.Result == ForeseeAnalisysResult.Success;
            }
        }
        public string ForeseeButtonDisabledToolTip
        {
            get
            {
                // A null Result gives an empty tooltip; TryGetValue leaves result null for an
                // unmapped outcome, which also becomes empty.
                if (Result == null) return "";
                string result;
                ResultsMapping.TryGetValue(Result.Result, out result);
                return result ?? "";
            }
        }

        public bool IsVisible
        {
            get { return true; }
        }
    }
}
