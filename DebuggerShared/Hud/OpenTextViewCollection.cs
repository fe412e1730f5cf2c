/*
 * Tracks the editor's open WPF text views and finds the one showing a given file. As a shared MEF
 * part it is both the creation listener the editor calls for interactive text views and the
 * instance other parts import, so the set it fills is the set they read. Views are added on
 * creation and removed when their Closed event fires, and ViewCreated lets others react to new
 * views. Errors in these callbacks are logged rather than thrown back into the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Dialogs.Options;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common.Services;
using IEnumerable = System.Collections.IEnumerable;

namespace DebuggerShared.Hud
{
    [Export(typeof(IOpenTextViewCollection))]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ContentType("text")]
    [TextViewRoleAttribute("INTERACTIVE")]
    public class OpenTextViewCollection : IWpfTextViewCreationListener, IEnumerable<IWpfTextView>,
                                          IOpenTextViewCollection
    {
        /// <summary>
        /// Holds each view once; a HashSet has no defined order, so when several views show one
        /// file the indexer's first match can be any of them.
        /// </summary>
        private readonly HashSet<IWpfTextView> _textViews = new HashSet<IWpfTextView>();
        public IEnumerator<IWpfTextView> GetEnumerator()
        {
            return _textViews.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void TextViewCreated(IWpfTextView textView)
        {
            try
            {
                _textViews.Add(textView);
                // Subscribing here lets OnClosed drop the view, so closed views no longer come
                // back from the indexer or from enumeration.
                textView.Closed += OnClosed;
                ViewCreated.Raise(this, new TextViewCreatedEventArgs(textView));
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        public event EventHandler<TextViewCreatedEventArgs> ViewCreated;

        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                // The sender is the view whose Closed event was subscribed to in TextViewCreated.
                var view = (IWpfTextView)sender;
                _textViews.Remove(view);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns null when no view matches. When nothing matches and the name equals a non-blank
        /// HudOptionPreviewViewModel.PreviewFileFullName, it returns the first view whose file name
        /// is blank, so targets for that name still land on a view.
        /// </summary>
        public IWpfTextView this[string fileName]
        {
            get
            {
                var textView = _textViews.FirstOrDefault(tv => tv.GetFileName().IsSameFileName(fileName));
                if (textView == null && fileName == HudOptionPreviewViewModel.PreviewFileFullName && !string.IsNullOrWhiteSpace(HudOptionPreviewViewModel.PreviewFileFullName))
                {
                    return _textViews.FirstOrDefault(tv => string.IsNullOrWhiteSpace(tv.GetFileName()));
                }
                return textView;
            }
        }

    }
}
