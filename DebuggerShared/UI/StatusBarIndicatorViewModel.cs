/*
 * Exposes the pending trace-message count to the status bar indicator as text and a
 * has-notifications flag, together with the two tracepoint commands. Both properties read the
 * model on each get. Start subscribes to the model's change event and raises their PropertyChanged
 * notifications on the dispatcher, so until Start runs, bindings never refresh.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using SolvaVex.Infrastructure.Common.Services;
using System.Reactive.Linq;

using DebuggerShared.Commands.QuickActions.Tracepoint;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.UI
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StatusBarIndicatorViewModel : ObservableObject, IStartable
    {
        private readonly IVisibleTraceMessageCounter _model;

        [ImportingConstructor]
        public StatusBarIndicatorViewModel(IVisibleTraceMessageCounter model,
            DeleteAllTracepointsCommand deleteAllTracepointsCommand, ShowTracepointMessagesCommand showTracepointMessagesCommand)
        {
            try {
                _model = model;
                DeleteAllTracepointsCommand = deleteAllTracepointsCommand;
                ShowTracepointMessagesCommand = showTracepointMessagesCommand;
            }
            catch (Exception ex) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public DeleteAllTracepointsCommand DeleteAllTracepointsCommand { get; private set; }

        public ShowTracepointMessagesCommand ShowTracepointMessagesCommand { get; private set; }

       
        public string IndicatorText
        {
            get
            {

                // Zero shows as an empty string rather than "0"; other counts use
                // invariant-culture digits.
                if (_model.PendingMessageCount == 0)
                    return String.Empty;
                return _model.PendingMessageCount.ToString(CultureInfo.InvariantCulture);
            }
            
        }

        public bool HasNotifications => _model.PendingMessageCount != 0;
       
        public void Start()
        {
            // Sample forwards at most one event per 16 ms window and drops windows that have none,
            // so a burst of count changes causes a single UI refresh. Because the getters read the
            // model live, that refresh still shows the latest count.
            Observable.FromEventPattern<EventArgs>(ev => _model.PendingMessageCountChanged += ev, ev => _model.PendingMessageCountChanged -= ev)
                .Sample(TimeSpan.FromMilliseconds(16))
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    RaisePropertyChanged(nameof(IndicatorText));
                    RaisePropertyChanged(nameof(HasNotifications));
                }, ErrorNotificationLogger.LogException);
        }

        public bool CanWaitForIdle => true;
    }
}
