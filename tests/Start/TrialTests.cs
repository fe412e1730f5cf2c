using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DebuggerShared.Helpers.License;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.Package.Menus.MenuCommands;
using SolvaVexCommands = DebuggerShared.Package.Menus.SolvaVexCommands;
using SafeDebuggerShared.Helpers.License;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The trial as LicenseAndTrialData works it out from the expiry date it keeps (28 days from a
    /// fresh install), and the menu commands it guards. Under mono the constructor and the licence
    /// file check can't run (SolvaVex.Infrastructure.Common's Consts holds a WPF Brush, so Consts can't load): the trial is set
    /// up as the constructor leaves it, its expiry date in the shared field and the instance in
    /// Instance.
    /// </summary>
    [Collection(nameof(TrialTests))] // LicenseAndTrialData keeps its expiry date and instance in statics
    public class TrialTests
    {
        internal static LicenseAndTrialData TrialEndingIn(int days)
        {
            var type = typeof(LicenseAndTrialData);
            var trial = (LicenseAndTrialData)FormatterServices.GetUninitializedObject(type);
            type.GetField("_trialExpireDate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.Today.AddDays(days));
            type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, trial);
            return trial;
        }

        [Theory]
        [InlineData(28, 0, true)]    // a fresh install
        [InlineData(0, 28, false)]   // the expiry day itself is out of the trial
        [InlineData(91, -63, false)] // an expiry more than 90 days ahead is no trial
        public void TheDayCountAndTheTrialFollowTheExpiryDate(int daysLeft, int dayInTrial, bool inTrial)
        {
            ITrialData trial = TrialEndingIn(daysLeft);

            Assert.Equal(dayInTrial, trial.DayInTrial);
            Assert.Equal(inTrial, trial.IsInTrial);
            if (inTrial) Assert.False(trial.IsExpired);
        }

        [Fact]
        public void ATrialProtectedMenuCommandRunsWhileTheTrialRuns()
        {
            TrialEndingIn(5);
            var presenter = new RecordingAboutWindowPresenter();
            var ran = false;

            new TrialProtectedCommandBuilder(presenter, () => ran = true).Single().Invoke();

            Assert.True(ran);
            Assert.Equal(0, presenter.TrialWindowsShown);
        }

        /// <summary>
        /// In Visual Studio the trial window shows instead; here the licence check behind the
        /// expired trial can't read the licence file (see above; nor can the logger, which throws
        /// out of Invoke), and the command still doesn't run.
        /// </summary>
        [Fact]
        public void ATrialProtectedMenuCommandDoesNotRunOnceTheTrialHasExpired()
        {
            TrialEndingIn(-1);
            var ran = false;

            var command = new TrialProtectedCommandBuilder(new RecordingAboutWindowPresenter(), () => ran = true).Single();

            Record.Exception(() => command.Invoke());

            Assert.False(ran);
        }

        /// <summary>
        /// The package adds what VsMenuCommandsProvider gathers from every menu builder; About stays
        /// open to an expired trial (it leads to registering).
        /// </summary>
        [Fact]
        public void TheMenuBuildersCommandsReachThePackageAndAboutOpensAfterTheTrial()
        {
            TrialEndingIn(-1);
            var presenter = new RecordingAboutWindowPresenter();
            var provider = new VsMenuCommandsProvider(new IMenuCommandItemsBuilder[] { new AboutWindow(presenter), new SolvaVexFeedback(presenter) });

            var commands = provider.CreateCommands().ToList();
            commands[0].Invoke();

            Assert.Equal(new[] { SolvaVexCommands.About, SolvaVexCommands.SolvaVexFeedback }, commands.Select(c => c.CommandID));
            Assert.Equal(1, presenter.AboutWindowsShown);
            Assert.Equal(0, presenter.TrialWindowsShown);
        }

        private class RecordingAboutWindowPresenter : IAboutWindowPresenter
        {
            public int TrialWindowsShown { get; private set; }

            public int AboutWindowsShown { get; private set; }

            public void ShowAboutWindow()
            {
                AboutWindowsShown++;
            }

            public void ShowTrialWindow()
            {
                TrialWindowsShown++;
            }
        }

        private class TrialProtectedCommandBuilder : MenuCommandBuilderBase
        {
            private readonly Action _action;

            public TrialProtectedCommandBuilder(IAboutWindowPresenter presenter, Action action) : base(presenter)
            {
                _action = action;
            }

            public MenuCommand Single()
            {
                return GetTrialProtectedMenuItem(SolvaVexCommands.About, _action);
            }

            public override IEnumerable<MenuCommand> GetMenuItems()
            {
                yield return Single();
            }
        }
    }
}
