/*
 * Creates one FloatingAdornmentManager for each WPF text view as soon as the view is created,
 * drawing on the adornment layer named by the subclass. All managers on a view share one
 * OverlappingAdornmentsManager kept in the view's property bag, and each manager is registered
 * with it, so an update in any one repositions all of them.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Floating
{
    internal class FloatingAdornmentManagerFactory : TextViewVisualizationProvider<FloatingAdornmentTag>, IWpfTextViewCreationListener
    {
        private readonly string _layerName;

        protected FloatingAdornmentManagerFactory(string key, string layerName) : base(key)
        {
            _layerName = layerName;
        }

        #region Implementation of IWpfTextViewCreationListener

        public void TextViewCreated(IWpfTextView textView)
        {
            try
            {
                // A failure here is caught and logged without UI, so creation of the editor view
                // goes on.
                GetOrCreateVisualization(textView);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
            }
        }

        #endregion
        
        private OverlappingAdornmentsManager GetOrCreateOverlappingManager(ITextView textView)
        {
            // GetOrCreateSingletonProperty returns the instance already stored for the view, so
            // the managers of every floating layer see the same collision set.
            return textView.Properties.GetOrCreateSingletonProperty(typeof(OverlappingAdornmentsManager), () => new OverlappingAdornmentsManager());
        }

        protected override ITextViewVisualization<FloatingAdornmentTag> CreateVisualization(ITextView textView)
        {
            var wpfTextView = textView as IWpfTextView;
            // Views that are not WPF views get no visualization.
            if (wpfTextView == null)
                return null;
            
            var overlappingManager = GetOrCreateOverlappingManager(wpfTextView);
            var manager = new FloatingAdornmentManager(wpfTextView, wpfTextView.GetAdornmentLayer(_layerName), overlappingManager);
            overlappingManager.AddManager(manager);
            manager.OnAdornmentUpdated += overlappingManager.UpdateAllAdornment;
            return manager;
        }

    }
}
