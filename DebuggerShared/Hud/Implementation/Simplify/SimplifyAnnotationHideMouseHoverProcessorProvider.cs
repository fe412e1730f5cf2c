/*
 * MEF-exported mouse processor provider for C# document views, ordered before the editor's default
 * mouse processor. Each view gets its own hide-on-hover processor. Processors created before Start
 * are made inactive and queued in a list. Start marks the provider active, activates each queued
 * processor and empties the list, so views opened later get processors that are active from the
 * start.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    [Export(typeof (IMouseProcessorProvider))]
    [Name("SimplifyAnnotationHideMouseHoverProcessorProvider")]
    [ContentType("CSharp")]
    [TextViewRole("DOCUMENT")]
    [Order(Before = "VisualStudioMouseProcessor")]
    internal sealed class SimplifyAnnotationHideMouseHoverProcessorProvider : IMouseProcessorProvider, IStartable
    {
        /// <summary>
        /// Holds only the most recently created processor; each GetAssociatedProcessor call
        /// overwrites it.
        /// </summary>
        private SimplifyAnnotationHideMouseHoverProcessor _mouseProcessor;
        /// <summary>
        /// Processors created before Start; Start activates them and then clears the list.
        /// </summary>
        private readonly List<SimplifyAnnotationHideMouseHoverProcessor> _inactiveProcessors = new List<SimplifyAnnotationHideMouseHoverProcessor>();
        private bool _active;
        private readonly IRoslynServices _roslyn;
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public SimplifyAnnotationHideMouseHoverProcessorProvider(IRoslynServices roslyn, 
            DataTipReplacerFactory dataTipReplacerFactory, 
            DebugController debugController)
        {
            // Failures while storing dependencies are logged without UI, so the constructor itself
            // does not throw during composition.
            try
            {
                _roslyn = roslyn;
                _debugController = debugController;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public bool CanWaitForIdle => true;

        /// <summary>
        /// Passes the current active flag to the new processor; if creation throws, the error is
        /// logged and null is returned.
        /// </summary>
        public IMouseProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            try
            {
                _mouseProcessor = new SimplifyAnnotationHideMouseHoverProcessor(wpfTextView, _roslyn, _debugController, _active);
                if (!_active)
                    _inactiveProcessors.Add(_mouseProcessor);
                return _mouseProcessor;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Sets the flag before draining the queue, so processors created afterwards start active
        /// instead of being queued.
        /// </summary>
        public void Start()
        {
            _active = true;
            foreach (var processor in _inactiveProcessors)
                processor.Activate();
            _inactiveProcessors.Clear();
        }
    }
}
