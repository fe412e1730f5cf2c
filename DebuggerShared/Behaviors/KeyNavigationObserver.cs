using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Behaviors
{
    /// <summary>
    /// Tells of the keys released in a code editor (ScrubbingBehavior scrubs with Up and Down);
    /// a handler that sets Handled keeps the key from the editor's later processors.
    /// </summary>
    public interface IKeyNavigationObserver
    {
        event EventHandler<KeyEventArgs> OnKeyUp;
    }

    /// <summary>
    /// One shared instance serves both exports: the editor asks it for a key processor per text
    /// view, and every processor raises this instance's OnKeyUp.
    /// </summary>
    [Export(typeof(IKeyNavigationObserver))]
    [Export(typeof(IKeyProcessorProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    [Name("KeyNavigationObserver")]
    [Order(Before = "VisualStudioKeyProcessor")]
    internal class KeyNavigationObserver : IKeyProcessorProvider, IKeyNavigationObserver
    {
        public event EventHandler<KeyEventArgs> OnKeyUp;

        public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            return new KeyUpProcessor(this);
        }

        private void RaiseKeyUp(KeyEventArgs args)
        {
            try
            {
                OnKeyUp?.Invoke(this, args);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("KeyNavigationObserver", exception);
            }
        }

        private class KeyUpProcessor : KeyProcessor
        {
            private readonly KeyNavigationObserver _observer;

            public KeyUpProcessor(KeyNavigationObserver observer)
            {
                _observer = observer;
            }

            public override void KeyUp(KeyEventArgs args)
            {
                _observer.RaiseKeyUp(args);
            }
        }
    }
}
