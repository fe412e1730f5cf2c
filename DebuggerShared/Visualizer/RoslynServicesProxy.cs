/*
 * Exports one shared IRoslynServices that forwards every call to a Visual Studio version-specific
 * implementation. The constructor receives all imported IRoslynServicesVSSpecific parts and keeps
 * the first one that reports support for the running Visual Studio version. If choosing fails, the
 * error is logged as a critical load failure. Each interface member then passes its arguments
 * straight to that implementation and returns its result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Visualizer
{

    [Export(typeof(IRoslynServices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RoslynServicesProxy : IRoslynServices, IStartable
    {
        /// <summary>
        /// Every imported version-specific implementation; only one is kept in _impl.
        /// </summary>
        private readonly IEnumerable<IRoslynServicesVSSpecific> _services;
        /// <summary>
        /// The implementation chosen in the constructor; no other member assigns it.
        /// </summary>
        private IRoslynServices _impl;

        [ImportingConstructor]
        public RoslynServicesProxy([ImportMany] IEnumerable<IRoslynServicesVSSpecific> services)
        {
            try
            {
                _services = services;
                try
                {
                    // Enumerable.First throws InvalidOperationException when no implementation
                    // matches or none was imported. The inner catch logs that wrapped as a
                    // critical load failure.
                    _impl = _services.First(
                        s =>
                        s.SupportsVisualStudioVersion(VisualStudioServices.GetVisualStudioVersion()));
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogException(new SolvaVexCriticalLoadFailureException(e));
                }
            }
            catch (Exception e)
            {
                // Any other constructor failure is logged without showing the error notification
                // UI.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        #region IRoslynServices Members

        public bool CanWaitForIdle
        {
            // This proxy always reports false.
            get { return false; }
        }

        public SemanticModel GetSemanticModel(SyntaxTree syntaxTree)
        {
            // Each member below forwards unchanged to the chosen implementation.
            return this._impl.GetSemanticModel(syntaxTree);
        }

        public SemanticModel GetSemanticModel(string forPath)
        {
            return this._impl.GetSemanticModel(forPath);
        }

        public SyntaxTree ParseCodeFromFile(string fullPath)
        {
            return this._impl.ParseCodeFromFile(fullPath);
        }

        public SyntaxTree ParseCodeFromView(IVsTextView view)
        {
            return this._impl.ParseCodeFromView(view);
        }

        public ITypeSymbol GetTypeSymbolByMetadataName(string metadataName)
        {
            return this._impl.GetTypeSymbolByMetadataName(metadataName);
        }

        public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract)
        {
            return this._impl.ExtractMethod(nodeToExtract);
        }

        public Workspace GetVisualStudioWorkspace()
        {
            return this._impl.GetVisualStudioWorkspace();
        }

        #endregion


        #region IStartable Members

        public void Start()
        {
            
        }

        #endregion
    }
}
