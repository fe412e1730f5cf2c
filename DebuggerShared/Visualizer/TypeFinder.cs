/*
 * Shared MEF type finder that keeps its analyzer in step with the debugger. On every break-state
 * change it asks `DebugController` for fresh parse data and builds a new analyzer. On entering
 * design mode it switches to the no-metadata analyzer. Each rebuild creates a new caching
 * analyzer, so cached results never outlive the break they were computed for.
 */
using System;
using DebuggerShared;
using EnvDTE;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ProfilingServerShared;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Extension_Methods;
using System.Collections.Concurrent;
using Microsoft.CodeAnalysis.CSharp.Symbols;
using System.ComponentModel.Composition;
using IServiceProvider = System.IServiceProvider;
using DebuggerShared.Services.EventArgs;
using SafeDebuggerShared.Visualizer.Controller;
using TypeInfo = DebuggerShared.Visualizer.TypeInfo;


namespace DebuggerShared.Visualizer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TypeFinder : ITypeFinder
    {
        private readonly DebugController _debugController;
        private IDebuggerTypeStringAnalyzer _typeAnalyzer;

        [ImportingConstructor]
        public TypeFinder(DebugController debugController)
        {
            try
            {
                this._debugController = debugController;
                // Subscribes before building the first analyzer, using whatever parse data the
                // controller has at composition time.
                this._debugController.BreakStateChanged += this.OnBreakStateDataChanged;
                this._debugController.EnterDesignMode += this.OnEnteredDesignMode;
                this._typeAnalyzer = CreateTypeAnalyzer(this._debugController.GetUpdatedParseData());
            }
            catch (Exception e)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public IDataValue GetFirstAncestor(DebugValue value)
        {
            DebugValue topmost = value;
            while (topmost.Parent != null)
            {
                topmost = topmost.Parent;
            }
            return topmost;
        }

        public DebugTypeInfo GetTypeInfo(IDataValue value)
        {
            return this._typeAnalyzer.GetTypeInfo(value.ConcreteTypeReference, value.DeclaredTypeReference);
        }

        public TypeInfo GetTypeInfo(string typeInCSharp)
        {
            return this._typeAnalyzer.GetTypeInfo(typeInCSharp);
        }

        /// <summary>
        /// In design mode there is no break to bind against, so symbols stop resolving and only
        /// syntax is produced.
        /// </summary>
        private void OnEnteredDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            this._typeAnalyzer = CreateTypeAnalyzer(null);
        }

        private void OnBreakStateDataChanged(object sender, DebuggerBreakStateData newData)
        {
            this._typeAnalyzer = CreateTypeAnalyzer(_debugController.GetUpdatedParseData());
        }

        /// <summary>
        /// Null parse data gives the syntax-only analyzer. Otherwise the analyzer binds at the
        /// stored `DebuggerPostion`, which is the brace-adjusted position.
        /// </summary>
        private static IDebuggerTypeStringAnalyzer CreateTypeAnalyzer(DebuggerBreakParseData parseData)
        {
            if (parseData == null)
            {
                return new NoMetadataAvailableTypeStringAnalyzer();
            }

            return new CachingDebuggerTypeStringAnalyzer(parseData.SemanticModel, parseData.DebuggerPostion);
        }
    }
}
