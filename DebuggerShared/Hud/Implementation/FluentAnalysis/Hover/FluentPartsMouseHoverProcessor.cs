/*
 * Adds a mouse processor to C# document views that finds the fluent part under the pointer and
 * asks the fluent orchestrator to highlight it. The provider creates a new processor for each
 * view. Processors created before Start runs begin inactive and wait in a list, and Start
 * activates them and empties the list. Each processor captures every mouse move as a document
 * position, a local point and a parsed syntax tree, and pushes it into a subject that is sampled
 * every 50 ms and observed on the dispatcher. OnMouseMove then finds a part from the text position
 * and another from the WPF element under the mouse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.UI.Utils;
using Microsoft.CodeAnalysis;
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis.Hover
{
    /// <summary>
    /// Ordered before VisualStudioMouseProcessor so this processor sees mouse events first, and
    /// limited to C# document views.
    /// </summary>
    [Export(typeof(IMouseProcessorProvider))]
    [Name("FluentPartsMouseHoverProcessorProvider")]
    [ContentType("CSharp")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    [Order(Before = "VisualStudioMouseProcessor")]
    internal sealed class FluentPartsMouseHoverProcessorProvider : IMouseProcessorProvider, IStartable
    {
        /// <summary>
        /// False until Start runs. Each new processor takes this value as its initial activation
        /// state.
        /// </summary>
        private bool _active;

        private readonly IRoslynServices _roslyn;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        private readonly IDataTipReplacer _replacementEngine;
        /// <summary>
        /// Holds only the most recently created processor and is overwritten for every new view.
        /// </summary>
        private FluentPartsMouseHoverProcessor _mouseProcessor;
        /// <summary>
        /// Processors created while inactive, waiting for Start to activate them.
        /// </summary>
        private readonly List<FluentPartsMouseHoverProcessor> _inactiveProcessors = new List<FluentPartsMouseHoverProcessor>();

        [ImportingConstructor]
        public FluentPartsMouseHoverProcessorProvider(IRoslynServices roslyn, IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState, DataTipReplacerFactory dataTipReplacerFactory)
        {
            try
            {
                _roslyn = roslyn;
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
                _replacementEngine = dataTipReplacerFactory.GetDataTipReplacer();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public bool CanWaitForIdle => true;

        /// <summary>
        /// On failure the exception is logged and null is returned, so that view gets no processor
        /// from this provider.
        /// </summary>
        public IMouseProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            try
            {
                _mouseProcessor = new FluentPartsMouseHoverProcessor(wpfTextView, _roslyn, _fluentOrchestrator,
                    _fluentPartState, _replacementEngine, _active);
                if (!_active)
                    _inactiveProcessors.Add(_mouseProcessor);
                return _mouseProcessor;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Activates each waiting processor once and empties the list. Processors created after
        /// this start active because _active is now true.
        /// </summary>
        public void Start()
        {
            _active = true;
            foreach (var processor in _inactiveProcessors)
                processor.Activate();
            _inactiveProcessors.Clear();
        }
    }

    internal class FluentPartsMouseHoverProcessor : MouseProcessorBase
    {
        /// <summary>
        /// A snapshot of one mouse move taken when the event arrives, so the sampled handler works
        /// on data captured at move time.
        /// </summary>
        private struct MousePosData
        {
            public DebuggerPosition DocPosition { get; set; }
            public Point MousePosition { get; set; }
            public SyntaxTree SyntaxTree { get; set; }
        }

        private bool _active;
        private readonly IWpfTextView _view;
        private readonly IVsTextView _viewAdapter;
        private IDataTipReplacer _replacementEngine;

        private readonly IRoslynServices _roslyn;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        /// <summary>
        /// Raw mouse moves. Sample lets at most the latest one per 50 ms window through to
        /// OnMouseMove.
        /// </summary>
        private readonly Subject<MousePosData> _mouseMovmentSubject = new Subject<MousePosData>();
        private readonly IDisposable _mouseMoveSubscription;

        public FluentPartsMouseHoverProcessor(IWpfTextView wpfTextView, IRoslynServices roslyn, IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState, IDataTipReplacer replacementEngine, bool active)
        {
            _view = wpfTextView;
            _roslyn = roslyn;
            _fluentOrchestrator = fluentOrchestrator;
            _fluentPartState = fluentPartState;
            _replacementEngine = replacementEngine;
            _active = active;

            _viewAdapter = VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(wpfTextView);

            // Sample emits the latest move of each 50 ms window, and ObserveOnDispatcher hands it
            // to the dispatcher thread, where OnMouseMove reads Mouse.DirectlyOver.
            _mouseMoveSubscription = _mouseMovmentSubject
                .Sample(TimeSpan.FromMilliseconds(50))
                .ObserveOnDispatcher()
                .Subscribe(OnMouseMove);
            // The subscription ends when the view closes.
            _view.Closed += (s, a) => _mouseMoveSubscription.Dispose();
        }

        public void Activate()
        {
            _active = true;
        }

        public override void PostprocessMouseMove(MouseEventArgs e)
        {
            // An inactive processor ignores moves entirely, including the PreprocessMouseMove call
            // below.
            if (!_active)
                return;

            try
            {
                // Without a view adapter, no document position can be read.
                if (_viewAdapter == null)
                    return;

                var localPoint = e.GetPosition(_view.VisualElement);

                DebuggerPosition? documentPoint = _viewAdapter.GetMousePosition();
                
                // The code is parsed on every move, before sampling. A move that lacks a tree or a
                // document position never reaches the subject.
                SyntaxTree syntaxTree = _roslyn.ParseCodeFromView(_viewAdapter);

                if (syntaxTree != null && documentPoint != null)
                {
                    var mouseMove = new MousePosData
                    {
                        DocPosition = documentPoint.Value,
                        MousePosition = localPoint,
                        SyntaxTree = syntaxTree
                    };
                    _mouseMovmentSubject.OnNext(mouseMove);
                }

                // Runs whether or not a move was queued.
                PreprocessMouseMove(e);
            }
            catch (Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Mouse", exc);
            }
        }

        private void OnMouseMove(MousePosData mouseMove)
        {
            if (!_active)
                return;

            // Converts the captured document position into a position in the captured tree.
            var position = mouseMove.SyntaxTree.GetPosition(mouseMove.DocPosition);
            // A part at index 0 matches on its whole node's span, which is false when its target
            // is a token. Other parts match on their target's text span. The first matching part
            // is used.
            var partToHighlight = _fluentPartState.Parts.FirstOrDefault(p => p.OperationIndex == 0 ? p.InvocationNameAndParametersVisualizationTarget.SyntaxNodeOrToken.AsNode()?.Span.Contains(position) == true : p.InvocationNameAndParametersVisualizationTarget.TextSpan.Contains(position));

            if (partToHighlight != null)
            {
                _fluentOrchestrator.HighlightPart(partToHighlight);
            }

            // The part under the WPF indicator is passed to HighlightPart on every sampled move,
            // after any text match. If no part view is under the mouse, null is passed.
            var part = GetPartBasedOnIndicator();

            _fluentOrchestrator.HighlightPart(part);
        }

        /// <summary>
        /// Walks from the element directly under the mouse up through its parents to the first
        /// FluentExpressionPartView and returns the FluentPart of its view model. Returns null when
        /// there is no element, no such view, or a data context of another type.
        /// </summary>
        private FluentPart GetPartBasedOnIndicator()
        {
            var identifier = Mouse.DirectlyOver as DependencyObject;
            if (identifier == null)
                return null;

            FluentExpressionPartView partView = identifier.GetSelfAndParents().FirstOrDefault(d => d is FluentExpressionPartView) as FluentExpressionPartView;
            if (partView == null)
                return null;

            return (partView?.DataContext as FluentExpressionPartViewModel)?.FluentPart;
        }
    }
}
