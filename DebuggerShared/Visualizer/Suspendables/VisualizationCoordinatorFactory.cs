/*
 * Shared MEF export that chooses, once, the visualization coordinator for the running edition.
 * Unlike the data-tip factory, it makes the choice and creates the lazy value inside the
 * constructor. Every later call to GetVisualizationCoordinator returns that same instance. With no
 * matching import it uses a coordinator that allows everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.Suspendables
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VisualizationCoordinatorFactory
    {
        private static readonly DummyVisualizationCoordinator Dummy = new DummyVisualizationCoordinator();

        private readonly IVisualizationCoordinator _visualizationCoordination;

        [ImportingConstructor]
        public VisualizationCoordinatorFactory([ImportMany] IEnumerable<Lazy<IVisualizationCoordinator, IFeatureMetaData>> lazyVisualizationCoordinationCollection)
        {
            try
            {
                // If two imports match, or creating the chosen one throws, the catch only logs, so
                // the field stays null and GetVisualizationCoordinator returns null.
                _visualizationCoordination = lazyVisualizationCoordinationCollection.SingleOrDefault(c => c.Metadata.LiteVersion == FeatureToggle.IsRunningLiteVersion)?.Value ?? Dummy;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public IVisualizationCoordinator GetVisualizationCoordinator()
        {
            return _visualizationCoordination;
        }

        /// <summary>
        /// Keeps no record of what has been visualized: CanVisualize is always true, and the
        /// returned disposable does nothing, so no component is ever blocked.
        /// </summary>
        private class DummyVisualizationCoordinator : IVisualizationCoordinator
        {
            public bool CanVisualize(System.Type visualizationType, SyntaxNode nodeToVisualize)
            {
                return true;
            }

            public System.IDisposable MarkAsVisualized(System.Type visualizationType, SyntaxNode nodeToVisualize)
            {
                return Disposable.Dummy;
            }
        }
    }
}
