using System;
using DebuggerShared.Package.Menus.MenuCommands;
using DebuggerShared.Services;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The Options command (OptionsWindowBuilder, and OpenOptionWindowCommand on the HUD preview tab)
    /// opens the window of the provider OptionWindowProviderFactory picks: the one FeatureToggle's
    /// version asks for, which is the full version's (OptionsViewModel).
    /// </summary>
    public class OptionWindowProviderTests
    {
        [Fact]
        public void TheFactoryPicksTheFullVersionsProvider()
        {
            var lite = new OptionWindowProvider();
            var full = new FullOptionWindowProvider(null);
            var factory = new OptionWindowProviderFactory(new[]
            {
                new Lazy<IOptionWindowProvider, IFeatureMetaData>(() => lite, new FeatureExportAttribute(typeof(IOptionWindowProvider), true)),
                new Lazy<IOptionWindowProvider, IFeatureMetaData>(() => full, new FeatureExportAttribute(typeof(IOptionWindowProvider), false))
            });

            Assert.Same(full, factory.GetOptionWindowProvider());
        }
    }
}
