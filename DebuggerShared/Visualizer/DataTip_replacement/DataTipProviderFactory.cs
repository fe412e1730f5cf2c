/*
 * Shared MEF export that picks the data-tip provider for the running edition. The importing
 * constructor only stores the lazy imports. On each call, GetDataTipProvider picks the one import
 * whose LiteVersion metadata equals FeatureToggle.IsRunningLiteVersion, and creates it on first
 * access to Value. When no import matches, it returns a provider that shows nothing.
 */
using System;
using DebuggerShared.UI;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using System.Collections.Generic;
using System.Linq;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DataTipProviderFactory
    {
        /// <summary>
        /// One static instance serves every factory; it keeps no state, so sharing it is harmless.
        /// </summary>
        private static readonly DummyDataTipProvider _dummyDataTipProvider = new DummyDataTipProvider();

        [ImportingConstructor]
        public DataTipProviderFactory([ImportMany] IEnumerable<Lazy<IDataTipProvider, IFeatureMetaData>> lazyIDataTipProviderCollection)
        {
            try
            {
                _lazyIDataTipProviderCollection = lazyIDataTipProviderCollection;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private class DummyDataTipProvider : IDataTipProvider
        {
            public DataTipWindowBase Window { get; }
            public bool AvoidShowingDataTip { get; set; }

            /// <summary>
            /// Always reports that no tip was shown, so ShowWindowOn returns false.
            /// </summary>
            public bool ShowDataTip(DataTipInfo dataTipInfo, int auraSize, Func<bool> allowClosing, EventHandler onClosed)
            {
                return false;
            }

            public void CloseDataTipIfOpen()
            {
                
            }
        }

        private readonly IEnumerable<Lazy<IDataTipProvider, IFeatureMetaData>> _lazyIDataTipProviderCollection; 

        public IDataTipProvider GetDataTipProvider()
        {
            // SingleOrDefault throws if two imports match the edition; this is not caught here, so
            // it reaches the caller.
            var dataTipProvider = _lazyIDataTipProviderCollection.SingleOrDefault(
                p => p.Metadata.LiteVersion == FeatureToggle.IsRunningLiteVersion)?.Value;
            return dataTipProvider ?? _dummyDataTipProvider;
        }
    }
}
