using System;
using System.Configuration;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Package.Menus;
using DebuggerShared.Visualizer.StatementsVisualization;
using Tests.Start;
using Xunit;

namespace Tests.Commands
{
    /// <summary>
    /// Menu commands of the Simplify HUD as the package gathers them (VsMenuCommandsProvider over the builders
    /// MEF imports), run from the menu command. Their repository and view models hold WPF types that mono can't
    /// load, so what runs after the settings change (the repository's update, the box lookup of the Alt+N status
    /// query) throws here, and the logger throws it out of Invoke.
    /// </summary>
    [Collection(nameof(TrialTests))] // the trial that guards the commands is kept in LicenseAndTrialData's statics
    public class MenuCommandsTests
    {
        /// <summary>The internal classes MEF composes, made as it makes them.</summary>
        private static object Create(string typeName, params object[] arguments)
        {
            return Activator.CreateInstance(typeof(VsMenuCommandsProvider).Assembly.GetType(typeName, true), arguments);
        }

        [Fact]
        public void Glance_mode_glances_all_values_then_restores_the_previous_mode()
        {
            TrialTests.TrialEndingIn(5);
            var repository = Create("DebuggerShared.Hud.Implementation.Simplify.CompleteExpressionViewModelRepository", null,
                Create("DebuggerShared.Hud.Implementation.Simplify.ExceptionHUDChecker", (object)new IExceptionHudAware[0]), new IAnnotationAboveLineObserver[0]);
            var provider = new VsMenuCommandsProvider(new[] { (IMenuCommandItemsBuilder)Create("DebuggerShared.Package.Menus.GlanceModeBuilder", null, repository) });
            var glanceMode = provider.CreateCommands().Single();
            SettingsSavingEventHandler noSettingsFile = (sender, args) => args.Cancel = true;
            var mode = ElviRioSettings.Default.GlanceMode;
            ElviRioSettings.Default.SettingsSaving += noSettingsFile;
            try
            {
                ElviRioSettings.Default.GlanceMode = (int)GlanceModeType.Hide;

                Record.Exception(() => glanceMode.Invoke());
                Assert.True(GlanceModeSettings.Default.GlanceAll);
                Assert.True(GlanceModeSettings.Default.GlanceCurrentLine);
                Assert.True(glanceMode.Checked);

                Record.Exception(() => glanceMode.Invoke());
                Assert.Equal(GlanceModeType.Hide, GlanceModeSettings.Default.GlanceMode);
                Assert.False(glanceMode.Checked);
            }
            finally
            {
                ElviRioSettings.Default.GlanceMode = mode;
                ElviRioSettings.Default.SettingsSaving -= noSettingsFile;
            }
        }

        /// <summary>
        /// Alt+1..9 each get their command (their status query, which looks up the box of the command's own
        /// number, can't run here: see above).
        /// </summary>
        [Fact]
        public void Simplify_1_to_9_and_the_arrows_are_built_with_their_ids()
        {
            var provider = new VsMenuCommandsProvider(new[] { (IMenuCommandItemsBuilder)Create("DebuggerShared.Package.Menus.MenuCommands.SimplifyCommandsBuilder", null, null) });

            Assert.Equal(Enumerable.Range(0x801, 9).Concat(new[] { 2064, 2065 }), provider.CreateCommands().Select(command => command.CommandID.ID));
        }
    }
}
