/*
 * Backs the joystick view: it exposes the wrapped expression view model and its tooltip, and
 * builds the glance menu controls from GlanceMenuFactory. It listens to ElviRioSettings, so a
 * GlanceMode change makes bound views re-read GlanceOptions. Dispose ends that subscription.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Commands.Context;
    using ProfilingServerShared;
    using SolvaVex.Infrastructure.Common.Events;
    using Services;
    using Visualizer;
    using Visualizer.ContextMenuProvider.Factory;
    using Visualizer.Factory;
    using Visualizer.StatementsVisualization.Model;

    #endregion

    public class SimplifyJoystickViewModel : ObservableObject, IDisposable
    {
        private readonly GlanceMenuFactory _glanceMenuFactory;
        private readonly IDisposable _listenTobugAidSettingsToken;

        public SimplifyJoystickViewModel(CompleteExpressionViewModel completeExpressionViewModel, GlanceMenuFactory glanceMenuFactory) {
            CompleteExpression = completeExpressionViewModel;
            _glanceMenuFactory = glanceMenuFactory;
            _listenTobugAidSettingsToken = ElviRioSettings.Default.SubscribeToPropertyChanged(this, OnSettingsChangedEventHandler);
        }

        private void OnSettingsChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ElviRioSettings.GlanceMode))
            {
                RaisePropertyChanged(nameof(GlanceOptions));
            }
        }

        public CompleteExpressionViewModel CompleteExpression { get; set; }
        public string ButtonTooltip { get { return CompleteExpression.ButtonTooltip; }}
        public bool IsMenuOpen { get; set; }
        /// <summary>
        /// Each read builds fresh 16 by 16 controls from a "Show All" entry in the Simplify
        /// context, with an empty value text and MissingDataValue, and returns them as a list.
        /// </summary>
        public IEnumerable<System.Windows.Controls.Control> GlanceOptions
        {
            get
            {
                var expressionTextAndValue = new ExpressionTextAndValue(SolvaVexContext.Simplify, "Show All", String.Empty, MissingDataValue.Instance);
                return _glanceMenuFactory.GetMenuItems(expressionTextAndValue).Select(vm => vm.CreateControl(16,16)).ToList();
            }
        }

        public void Dispose()
        {
            // The null-conditional call means Dispose does nothing if no subscription token was
            // stored.
            _listenTobugAidSettingsToken?.Dispose();
        }
    }
}
