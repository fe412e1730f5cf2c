/*
 * Creates view models for LINQ statements by delegating to the post-execution factory with no
 * failure reason, then hides the wand on the returned view model. The class is exported to MEF as
 * one shared instance, so every importer gets the same object.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LinqCompleteExpressionFactory
    {        
        private readonly PostCompleteExpressionFactory _postCompleteExpressionFactory;
        
        [ImportingConstructor]
        public LinqCompleteExpressionFactory(
            PostCompleteExpressionFactory postCompleteExpressionFactory)
        {
            try
            {                
                _postCompleteExpressionFactory = postCompleteExpressionFactory;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Each call yields a new view model from the post factory, and ShowWand is switched off
        /// only after construction, overriding whatever its constructor set.
        /// </summary>
        public CompleteExpressionViewModel Create(SyntaxNode nextStatementToExecute)
        {
            var viewModel = _postCompleteExpressionFactory.Create(null, nextStatementToExecute);

            viewModel.ShowWand = false;
            return viewModel;
        }
    }
}
