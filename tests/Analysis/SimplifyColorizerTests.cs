using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Configuration;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Visualizer.Controller;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// The Simplify HUD's true/false colouring: among the controllers MEF hands VisualizationControllersManager
    /// is one that draws through SimplifyColorizerVisualization. The visualization's own parts (text backgrounds
    /// with WPF brushes) and the drawing, which reads the view models, hold WPF types mono can't load: the
    /// visualization is handed in unbuilt.
    /// </summary>
    [Collection(nameof(ElviRioSettings))] // ElviRioSettings.Default and its subscribers are shared
    public class SimplifyColorizerTests
    {
        [Fact]
        public void A_controller_MEF_hands_the_manager_draws_the_Simplify_colouring()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(SimplifyColorizerController), typeof(CompleteExpressionViewModelRepository),
                typeof(ExceptionHUDChecker), typeof(OpenTextViewCollection), typeof(DelayedDispatcherActionRunner), typeof(VisualizationCoordinatorFactory)));
            var colorizer = (SimplifyColorizerVisualization)FormatterServices.GetUninitializedObject(typeof(SimplifyColorizerVisualization));
            container.ComposeExportedValue(colorizer);
            container.ComposeExportedValue((DebugController)FormatterServices.GetUninitializedObject(typeof(DebugController)));

            var controller = container.GetExportedValues<IVisualizationController>().OfType<SimplifyColorizerController>().Single();

            var visualization = typeof(HudVisualizationControllerBase).GetField("_visualization", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            Assert.Same(colorizer, visualization);

            // The controller stays subscribed to the settings, and its update can't run under mono: unsubscribe it, so the
            // settings other tests change don't reach it.
            var handlers = typeof(ApplicationSettingsBase).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(f => f.FieldType == typeof(PropertyChangedEventHandler)).GetValue(ElviRioSettings.Default) as PropertyChangedEventHandler;
            foreach (PropertyChangedEventHandler handler in handlers.GetInvocationList())
                if (handler.Target?.GetType().GetFields().Any(f => f.GetValue(handler.Target) == controller) == true)
                    ElviRioSettings.Default.PropertyChanged -= handler;
        }
    }
}
