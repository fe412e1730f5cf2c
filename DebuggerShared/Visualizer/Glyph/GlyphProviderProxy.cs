/*
 * Shared MEF export of IGlyphProvider that receives every imported version-specific glyph provider
 * and, when started, keeps the first one that reports support for the running Visual Studio
 * version. Every glyph member then forwards to that chosen provider. Start must run before any
 * other member is used, because _impl stays null until then and each forwarding call dereferences
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Image = System.Windows.Controls.Image;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Glyph
{
    [Export(typeof(IGlyphProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GlyphProviderProxy : IGlyphProvider, IStartable
    {
        /// <summary>
        /// All version-specific providers found by MEF; only one of them is ever used, chosen in
        /// Start.
        /// </summary>
        private readonly IEnumerable<IGlyphProviderVSSpecific> _services;
        /// <summary>
        /// Chosen provider; null until Start succeeds.
        /// </summary>
        private IGlyphProvider _impl;

        [ImportingConstructor]
        public GlyphProviderProxy([ImportMany]IEnumerable<IGlyphProviderVSSpecific> services)
        {
            try
            {
                _services = services;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void Start()
        {
            try
            {
                // First throws when no provider accepts the version, and also when _services was
                // left null by a failed constructor; both cases land in the catch below.
                _impl = _services.First(s => s.SupportsVisualStudioVersion(VisualStudioServices.GetVisualStudioVersion()));
            }
            catch (Exception e)
            {
                // Any selection failure is wrapped as a critical load failure, logged, then
                // thrown, so startup cannot go on without a provider.
                var ex = new SolvaVexCriticalLoadFailureException(e);
                ErrorNotificationLogger.LogException(ex);
                throw ex;
            }
        }

        public bool CanWaitForIdle
        {
            get { return false; }
        }

        public Image DefaultGlyph
        {
            get
            {
                return _impl.DefaultGlyph;
            }
        }

        public Image GetGlyph(DebugValue value)
        {
            return _impl.GetGlyph(value);
        }

        public Image GetGlyph(ISymbol symbol)
        {
            return _impl.GetGlyph(symbol);
        }

        public Image GetGlyph(enum_DBG_ATTRIB_FLAGS flags)
        {
            return _impl.GetGlyph(flags);
        }

        public Image GetCustomExpressionImage()
        {
            return _impl.GetCustomExpressionImage();
        }

        public Completion CreateCompletionWithGlyph(ISymbol symbol)
        {
            return _impl.CreateCompletionWithGlyph(symbol);
        }
    }
}
