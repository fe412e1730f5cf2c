/*
 * Places the exception banner in the editor as an interline adornment. The factory builds an
 * ExceptionPrecognitionView with a new view model bound to the shared analyzer. The tagger
 * provider supplies interline tags for primary code documents under its key, and
 * ExceptionPrecognitionFloatingVisualization joins both to the open text views through
 * InterlineVisualization.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    [Export]
    internal class ExceptionPrecognitionAdornmentFactory :
        InterlineAnnotationAdornmentFactory
    {
        /// <summary>
        /// Shared analyzer handed to every view model this factory creates.
        /// </summary>
        private readonly ExceptionPrecognitionAnalyzer _exceptionPrecognitionAnalyzer;

        [ImportingConstructor]
        public ExceptionPrecognitionAdornmentFactory( ExceptionPrecognitionAnalyzer exceptionPrecognitionAnalyzer )
        {
            // Any exception here is logged without showing error UI instead of propagating out of
            // MEF composition.
            try
            {
                _exceptionPrecognitionAnalyzer = exceptionPrecognitionAnalyzer;
            }
            catch( Exception ex )
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Error in MEF ctor", ex );
            }
        }

        protected override FrameworkElement CreateView()
        {
            return new ExceptionPrecognitionView();
        }

        /// <summary>
        /// Each adornment gets its own view model subscribed to the shared analyzer; disposing it
        /// detaches the subscription.
        /// </summary>
        protected override ObservableObject CreateViewModel( VisualizationTarget visualizationTarget )
        {
            return new ExceptionPrecognitionViewModel( _exceptionPrecognitionAnalyzer );
        }
    }

    [Export]
    [Export( typeof( IViewTaggerProvider ) )]
    [TagType( typeof( InterLineAdornmentTag ) )]
    [Microsoft.VisualStudio.Text.Editor.TextViewRole( Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.PrimaryDocument )]
    [ContentType( "code" )]
    class ExceptionPrecorgnitionTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// Passed to the base InterLineHudTaggerProvider to identify these tags.
        /// </summary>
        private const string Key = "ExceptionPrecorgnition";
        public ExceptionPrecorgnitionTaggerProvider()
            : base( Key)
        {
        }
    }

    [Export]
    internal class ExceptionPrecognitionFloatingVisualization : InterlineVisualization
    {
        /// <summary>
        /// The constructor is protected but marked [ImportingConstructor], so MEF creates the part,
        /// importing the factory and tagger provider by their concrete exported types.
        /// </summary>
        [ImportingConstructor]
        protected ExceptionPrecognitionFloatingVisualization( OpenTextViewCollection openTextViewCollection,
         ExceptionPrecognitionAdornmentFactory adornmentFactory,
         ExceptionPrecorgnitionTaggerProvider taggerProvider )
            : base( openTextViewCollection, adornmentFactory, taggerProvider )
        {
        }
    }
}
