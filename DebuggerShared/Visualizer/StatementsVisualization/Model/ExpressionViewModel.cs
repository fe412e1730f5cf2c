/*
 * Forms the abstract base for boxes that show an evaluated expression's value inline. Subclasses
 * supply the context, display text and expression text. Assigning ExpressionWithValue is the main
 * entry point: it builds the ExpressionTextAndValue that the context and wand menus are created
 * from, then refreshes the name/value pairs and the one-line value text. Star-change observers are
 * subscribed in the constructor and unsubscribed in Dispose, and each star change re-runs
 * UpdateValuePresentor. Highlighting drives the border thickness and whether the wand shows. Width
 * and visibility hooks are virtual so subclasses can change how the box is laid out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Dialogs.Options;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using Control = System.Windows.Controls.Control;
using VisualizerShared = DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    public abstract class ExpressionViewModel : ObservableObject, IDisposable, IInterlineViewModel
    {        
        public abstract ExpressionViewModelType ViewModelType { get; }
        protected abstract SolvaVexContext GetContext();

        public ICommand HighlightOnMouseEnterCommand { get; set; }

        private string _valueText;
        private ExpressionWithValue _expressionWithValue;
        private ObservableCollection<NameValuePair> _nameValuePair;
        private readonly IEnumerable<IStarsChangedObserver> _starsChangedObservers;
        private readonly bool _canShowWand;
        private bool _hasStarred;
        private bool _isHighlighted;
        private bool _useMinimalistStyle;

        /// <summary>
        /// The observer sequence is enumerated here and again in Dispose, so it must yield the same
        /// observers both times for every handler to be removed.
        /// </summary>
        protected ExpressionViewModel(IEnumerable<IStarsChangedObserver> starsChangedObservers, bool canShowWand = true)
        {
            _starsChangedObservers = starsChangedObservers;
            _canShowWand = canShowWand;
            foreach (var starsChangedObserver in _starsChangedObservers)
            {
                starsChangedObserver.StarsChanged += OnStarsChanged;
            }
            HighlightOnMouseEnterCommand = new RelayCommand(_ => HighlightOnMouseEnter());
        }

        protected abstract string GetDisplayText(ExpressionWithValue ev);

        protected abstract string GetExpressionText(ExpressionWithValue ev);

        protected virtual void HighlightOnMouseEnter()
        {
        }

        public bool UseMinimalistStyle
        {
            get { return _useMinimalistStyle; }
            set
            {
                _useMinimalistStyle = value;
                RaisePropertyChanged("UseMinimalistStyle");
            }
        }

        /// <summary>
        /// Casts the stored settings index straight to the enum, so an index outside the enum's
        /// values gives an undefined member.
        /// </summary>
        public AnnotationCornerStyleType AnnotationCornerStyles => (AnnotationCornerStyleType)ElviRioSettings.Default.AnnotationCornerIndex;

        /// <summary>
        /// Returns early when the new value is equal, which avoids rebuilding menus and text. The
        /// menu data has to be rebuilt before UpdateValuePresentor runs, because the presentor
        /// reads the new value.
        /// </summary>
        public ExpressionWithValue ExpressionWithValue
        {
            get { return _expressionWithValue; }
            set
            {
                if (Equals(value, _expressionWithValue)) { return; }
                _expressionWithValue = value;
                ExpressionTextAndValue = new ExpressionTextAndValue(GetContext(), GetDisplayText(ExpressionWithValue), GetExpressionText(ExpressionWithValue),ExpressionWithValue.Value);
                UpdateValuePresentor();
                RaisePropertyChanged("ExpressionWithValue");
                RaisePropertyChanged("ValueText");
                RaisePropertyChanged("TypeText");
            }
        }

        [UsedImplicitly]
        public ObservableCollection<Control> ContextMenuItems
        {
            get
            {
                return new ObservableCollection<Control>(VisualizerShared.SimplifyContextMenuFactory.GetContextMenuItems(ExpressionTextAndValue)
                                                                                                    .Select(vm => vm.CreateControl(14.0, 14.0)));
            }
        }

        [UsedImplicitly]
        public ObservableCollection<Control> MagicWandMenuItems
        {
            get
            {
                return new ObservableCollection<Control>(GetMenuItemVMs().Select(vm => vm.CreateControl(14.0, 14.0)));
            }
        }

        private IEnumerable<MenuItemViewModel> GetMenuItemVMs()
        {
            return VisualizerShared.SimplifyContextMenuFactory.GetWandMenuItems(ExpressionTextAndValue);
        }

        /// <summary>
        /// This is true only when the instance is a SideEffectViewModel.
        /// </summary>
        public bool HasSideEffects => this is SideEffectViewModel;

        [UsedImplicitly]
        public virtual bool ShouldShowWand
        {
            get
            {
                return _canShowWand && (IsHighlighted || GetContext() != SolvaVexContext.Simplify)                                  
                       && GetMenuItemVMs().Any(c => c.Visibility == Visibility.Visible)
                       && !ExpressionWithValue.Expression.IsKindOf(RoslynConsts.Literals);
            }
        }

        [UsedImplicitly]
        public String TypeText => ExpressionWithValue.Value.DeclaredTypeReference;

        [UsedImplicitly]
        public string ValueText
        {
            // The getter computes the text lazily through the setter on first read, so the first
            // read also raises "ValueText".
            get { if (_valueText == null) ValueText = GetValueText(); return _valueText; }
            set
            {
                if (_valueText == value) { return; }
                _valueText = value;
                RaisePropertyChanged("ValueText");
            }
        }

        /// <summary>
        /// Splits on both '\n' and '\r', keeps the first piece trimmed, and adds "…" when there was
        /// more than one piece. For example, "a\r\nb" splits into "a", "" and "b", which gives
        /// "a…".
        /// </summary>
        protected virtual string GetValueText()
        {
            var lines = ExpressionWithValue.DisplayText().Split('\n', '\r');
            if (lines.Length == 1)
            {
                return lines.First().Trim();
            }
            return lines.First().Trim() + "…";
        }

        public ExpressionTextAndValue ExpressionTextAndValue { get; private set; }

        /// <summary>
        /// Compares against ValueText before assigning. That read may itself compute and set the
        /// text the first time.
        /// </summary>
        public void UpdateValuePresentor()
        {            
            UpdateNameValuePairs(ExpressionWithValue.GetNameValuePairs());
            var newValueText = GetValueText();
            if (ValueText == newValueText)
            {
                return;
            }
            ValueText = newValueText;
        }

        /// <summary>
        /// Leaves the collection empty when there are no pairs, or when there is a single pair that
        /// is not starred. HasStarred is raised on both paths because its value depends on the
        /// collection's count.
        /// </summary>
        private void UpdateNameValuePairs(NameValuePair[] newPairs)
        {
            NameValuePairs.Clear();
            if (newPairs == null || (newPairs.Length == 1 && !newPairs[0].IsStarred))
            {
                RaisePropertyChanged("HasStarred");                
                return;
            }
            foreach (var pairs in newPairs)
            {
                NameValuePairs.Add(pairs);
            }
            RaisePropertyChanged("HasStarred");
        }
        [UsedImplicitly]
        public bool HasStarred
        {
            // This is true whenever the collection has any pairs at all. For example, two
            // unstarred pairs still count as true, because only the single-unstarred case is
            // filtered out upstream.
            get
            {
                _hasStarred = NameValuePairs != null && NameValuePairs.Count > 0;
                return _hasStarred;
            }
        }

        public ObservableCollection<NameValuePair> NameValuePairs
        {
            get { return _nameValuePair ?? (_nameValuePair = new ObservableCollection<NameValuePair>()); }
            set
            {
                _nameValuePair = value;
                RaisePropertyChanged("NameValuePairs");
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                RaisePropertyChanged("IsHighlighted");
                RaisePropertyChanged("BorderThickness");
                RaisePropertyChanged("ShouldShowWand");
            }
        }

        /// <summary>
        /// The highlighted width is 2 and the normal width is 1. A box above the line has no top
        /// edge; otherwise it has no bottom edge.
        /// </summary>
        public Thickness BorderThickness => ShouldBeAboveLine ? new Thickness(IsHighlighted ? 2 : 1, 0, IsHighlighted ? 2 : 1, IsHighlighted ? 2 : 1) :
            new Thickness(IsHighlighted ? 2 : 1, IsHighlighted ? 2 : 1, IsHighlighted ? 2 : 1, 0);

        public virtual bool ShouldBeAboveLine => ElviRioSettings.Default.SimplifyBoxesShouldBeAboveLine;

        public virtual void Dispose()
        {
            foreach (var starsChangedObserver in _starsChangedObservers)
            {
                starsChangedObserver.StarsChanged -= OnStarsChanged;
            }
        }

        private void OnStarsChanged(object sender, StarsChangedEventArgs starsChangedEventArgs)
        {
            UpdateValuePresentor();
        }

        /// <summary>
        /// Returns true when no value or concrete type is known. Otherwise it returns true for a
        /// null value, a primitive, string or enum, a special type, a type with a ToString override
        /// or DebuggerDisplay attribute, or any starred pair.
        /// </summary>
        public bool IsShowingMeaningfulInformation()
        {
            var dataValue = ExpressionWithValue.Value;
            if (dataValue == null)
            {
                return true;
            }
            var concreteType = dataValue.GetConcreteType();
            if (concreteType == null)
            {
                return true;
            }
            return dataValue.IsNull || concreteType.IsStringOrPrimitiveOrEnum() || concreteType.SpecialType != SpecialType.None 
                || concreteType.HasToStringOverride() || concreteType.HasOrInheritsAttribute<DebuggerDisplayAttribute>()
                || NameValuePairs.Any(nvp => nvp.IsStarred);
        }

        /// <summary>
        /// Only a DebugValue can report stale data. Any other value type gives false.
        /// </summary>
        public bool IsShowingStaleData()
        {
            var value = ExpressionWithValue.Value as DebugValue;
            return value != null && value.IsStale;
        }

        public virtual bool IsVisible { get { return true; } }

        public virtual bool ShouldExpandWidthBasedOnItemsBelowIt
        {
            get { return false; }
        }

        /// <summary>
        /// This is always Center for every subclass, since the property is not virtual.
        /// </summary>
        public ExpantionMode ExpantionMode
        {
            get { return ExpantionMode.Center; }
        }
        /// <summary>
        /// By default the box widens only when IsShowingMeaningfulInformation holds.
        /// </summary>
        public virtual bool ShouldExpandWidthIfNeccesary()
        {
            return IsShowingMeaningfulInformation();
        }
    }    
}
