using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common.Services;
using System;
#if INTEGRATION
using ClrPrivateHelpers;
#else
using System.ComponentModel.Composition;

#endif

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TextMarkerEmphasizer : IStartable
    {
        private readonly ITextMarkerEmphasizerWorker _textMarkerEmphasizerWorker;

        public event EventHandler<EventArgs> TextMarkerRestored = (a, b) => { };

        [ImportingConstructor]
        public TextMarkerEmphasizer(ITextMarkerEmphasizerWorker textMarkerEmphasizerWorker)
        {
            try
            {
                _textMarkerEmphasizerWorker = textMarkerEmphasizerWorker;
                _textMarkerEmphasizerWorker.TextMarkerRestored += TextMarkerEmphasizerWorker_TextMarkerRestored;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public bool CanWaitForIdle => true;

        public void Start()
        {
            _textMarkerEmphasizerWorker.Initialize();
        }

        private void TextMarkerEmphasizerWorker_TextMarkerRestored(object sender, EventArgs e)
        {
            TextMarkerRestored(this, EventArgs.Empty);
        }
    }
}
