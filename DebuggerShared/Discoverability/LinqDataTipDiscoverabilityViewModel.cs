/*
 * Defines the tip about scrolling with the mouse wheel. It uses two different animation files and
 * passes the theming manager through to the base.
 */
using DebuggerShared.Themes;
using System;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Discoverability
{
    public class LinqDataTipDiscoverabilityViewModel : DiscoverabilityViewModelBase
    {
        public static readonly string ViewName = "LinqDataTip";

        #region Constructors

        public LinqDataTipDiscoverabilityViewModel(Action closeAction, IThemingManager themingManager)
            : base(ViewName, Consts.ResourcesPath + "LinqDataTipDiscovreabilityDark.gif", Consts.ResourcesPath + "LinqDataTipDiscovreabilityWhite.gif",
               closeAction, "Scroll with mouse wheel", themingManager)
        {
            // Keeps the window at its default size, because DiscoverabilityWindow resizes only
            // high tips.
            IsHigh = false;
        }

        #endregion
    }
}
