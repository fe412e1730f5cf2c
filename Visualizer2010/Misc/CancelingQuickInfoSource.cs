/*
 * Registers a quick-info source for C# buffers that adds no content of its own. Whenever the
 * data-tip provider reports that a data tip should be avoided, it dismisses the quick-info
 * session. Errors in creation or augmentation are logged and not thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;

namespace Visualizer2010.Misc
{
    [Export(typeof(IQuickInfoSourceProvider))]
    [Name("disable quick info")]
    [ContentType("csharp")]
    class DisableQuickInfoSourceProvider : IQuickInfoSourceProvider
    {
        public IQuickInfoSource TryCreateQuickInfoSource(ITextBuffer textBuffer)
        {
            try
            {
                return new CancelingQuickInfoSource();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
            // Reached only if construction threw; returning null gives that buffer no source.
            return null;
        }
    }

    class CancelingQuickInfoSource : IQuickInfoSource
    {
        public void AugmentQuickInfoSession(IQuickInfoSession session, IList<object> quickInfoContent,
                                            out ITrackingSpan applicableToSpan)
        {
            try
            {
                // The out parameter must be assigned on every path, so it is also set again in the
                // catch block.
                applicableToSpan = null;

                // The provider is fetched from the component model on each augmentation, so the
                // current value of AvoidShowingDataTip is used every time.
                if (VisualStudioServices.ComponentModel
                                    .GetService<DataTipProviderFactory>()
                                    .GetDataTipProvider()
                                    .AvoidShowingDataTip)
                {
                    session.Dismiss();
                }
            }
            catch (Exception e)
            {
                applicableToSpan = null;
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
        }

        /// <summary>
        /// The source holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
