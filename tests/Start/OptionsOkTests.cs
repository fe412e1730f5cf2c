using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using DebuggerShared;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Dialogs;
using DebuggerShared.Visualizer.WatchTree.Model;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// Options OK (OptionsViewModel.OnOkCommand) copies every setting of the window's ElviRioSettings, read from the
    /// settings file, over ElviRioSettings.Default and saves it; what the session changes before and after stays.
    /// The settings are saved under a folder of the test's own (mono keeps user settings under XDG_DATA_HOME; Default
    /// saves through a provider made there), with telemetry off (it logs through WPF types mono can't load).
    /// </summary>
    [Collection(nameof(ElviRioSettings))] // ElviRioSettings.Default and its subscribers are shared
    public class OptionsOkTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "OptionsOkTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly bool _reports = ElviRioSettings.Default.IsAllowedToSendErrorReports;
        private readonly SettingsProvider _provider;

        public OptionsOkTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
            var provider = new LocalFileSettingsProvider();
            provider.Initialize(null, null);
            _provider = SaveDefaultThrough(provider);
            ElviRioSettings.Default.IsAllowedToSendErrorReports = false;
            // Mono saves a setting not read yet as null, which its Rect converter can't write: read them all.
            foreach (SettingsProperty property in ElviRioSettings.Default.Properties) GC.KeepAlive(ElviRioSettings.Default[property.Name]);
        }

        public void Dispose()
        {
            SaveDefaultThrough(_provider);
            ElviRioSettings.Default.IsAllowedToSendErrorReports = _reports;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private static SettingsProvider SaveDefaultThrough(SettingsProvider provider)
        {
            var settings = ElviRioSettings.Default;
            var old = settings.Providers[provider.Name];
            settings.Providers.Remove(provider.Name);
            settings.Providers.Add(provider);
            foreach (SettingsProperty property in settings.Properties) property.Provider = provider;
            return old;
        }

        private static void Ok()
        {
            typeof(OptionsViewModel).GetMethod("CopySettings", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new ElviRioSettings(), ElviRioSettings.Default });
            ElviRioSettings.Default.Save();
        }

        [Fact]
        public void StarsMadeAfterOkAreSaved()
        {
            var type = "Person" + Guid.NewGuid().ToString("N");
            var revealManager = new RevealManager();
            revealManager.StarOrUnstarExpression(new MemberReferenceObjectPath(type, "Name"), true, null);
            Ok();
            revealManager.StarOrUnstarExpression(new MemberReferenceObjectPath(type, "Age"), true, null);

            Assert.Equal(new[] { "Name", "Age" }, new ElviRioSettings().GetStarredItemsUniqueIDs(type));
        }

        [Fact]
        public void CustomExpressionsShownBeforeOkSaveTheirEdits()
        {
            var expression = new CustomExpressionObjectPath("Person" + Guid.NewGuid().ToString("N"), "[obj].Name");
            expression.Save();
            Ok();
            expression.InternalName = "[obj].Age"; // editing its row (ExpressionTreeNode.NodeEditText)
            expression.Save();

            Assert.Equal(new[] { "[obj].Age" }, new ElviRioSettings().GetCustomExpressions(expression.RelatedToType).Select(e => e.InternalName));
        }

        [Fact]
        public void MethodsMarkedPureStayMarkedAfterOk()
        {
            var method = CSharpCompilation.Create("Marked", new[] { CSharpSyntaxTree.ParseText("class Marked { int Get() => 1; }") })
                .GetTypeByMetadataName("Marked").GetMembers("Get").Single();
            var repository = new UserMarkedPureMethodRepository();
            repository.Add(method);
            Ok();

            Assert.True(repository.Contains(method));
            repository.Remove(method);
        }
    }
}
