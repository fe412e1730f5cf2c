/*
 * Resolves a view control type to the pane class that hosts it, then asks the package to find or
 * create that pane. GetToolWindow looks up the pane type, and FindOrCreateToolWindow checks that
 * the result implements IToolWindowPane for the requested content. The type map is static and is
 * filled once. The package must be set, by the constructor or by Initialize, before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Shell;

namespace SolvaVex
{
    using DebuggerShared.Services;
    using DebuggerShared.Services.ToolWindows;
    using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
    using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow;
    using SolvaVex.DebuggerSharedPro.Visualizer.ForEach.Control;
    using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;

    public class ToolWindowFactory : IToolWindowFactory
    {
        private Package _package;
        /// <summary>
        /// Key is the content control type and value is the pane class; the map is shared by all
        /// instances.
        /// </summary>
        private static Dictionary<Type, Type> _creators;

        public ToolWindowFactory(Package package)
        {
            _package = package;
        }

        public void Initialize(Package package)
        {
            // Only a factory constructed with a null package can be initialized; a second package
            // is rejected.
            if(_package != null)
                throw new InvalidOperationException("ToolWindowFactory was already initialized - You may not initialize it twice");

            _package = package;
        }

        public IToolWindowPane<TContentType> GetToolWindow<TContentType>()
        {
            Type toolWindowType;

            // Only the four control types in the static map resolve; any other content type throws
            // here.
            if (!_creators.TryGetValue(typeof(TContentType), out toolWindowType))
                throw new InvalidOperationException($"Unable to find the Tool Window for requested content {typeof(TContentType)}");

            return this.FindOrCreateToolWindow<TContentType>(toolWindowType);
        }

        public IToolWindowPane<ContentType> FindOrCreateToolWindow<ContentType>(Type toolWindowType)
        {
            if (toolWindowType == null)
                throw new ArgumentNullException("toolWindowType");

            // With instance id 0 and create set to true, the package returns the existing pane or
            // builds a new one.
            ToolWindowPane window = _package.FindToolWindow(toolWindowType, 0, true);

            if (window == null)
                throw new ApplicationException($"FindToolWindow type {toolWindowType} return null");

            if(!(window is IToolWindowPane<ContentType>))
                throw new InvalidOperationException($"toolWindowType must be of interface IToolWindowPane. The following type isn't: {window.GetType().Name}");

            if (window == null || window.Frame == null)
                throw new NotSupportedException("Can not create Toolwindow: " + toolWindowType.Name);

            return (IToolWindowPane<ContentType>)window;
        }

        static ToolWindowFactory()
        {
            _creators = new Dictionary<Type, Type>
            {
                {typeof(ForEachControl), typeof(ForEachToolWindow)},
                {typeof(TracepointsControl), typeof(TracepointsViewerWindow) },
                {typeof(ExceptionsControl), typeof(ExceptionViewerWindow) },
                {typeof(FluentExpressionResultsView), typeof(FluentExpressionResultsToolWindow) },
            };
        }

        public bool ToolWindowExists<T>()
        {
            // T goes straight to FindToolWindow, so it must be the pane class rather than the
            // content type; create false only checks and builds nothing.
            return _package.FindToolWindow(typeof(T), 0, false) != null;
        }

        public bool ToolWindowExists(Guid toolWindowGuid)
        {
            // Single throws unless exactly one mapped pane class has this GUID.
            var type = _creators.Values.Single(t => t.GUID == toolWindowGuid);
            return _package.FindToolWindow(type, 0, false) != null;
        }
    }
}
