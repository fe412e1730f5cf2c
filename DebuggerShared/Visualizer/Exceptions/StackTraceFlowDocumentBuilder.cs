/*
 * Builds a WPF FlowDocument for a stack trace, with one line per frame. Class and method names
 * become hyperlinks when Roslyn finds their symbols in source. The file and line part links to the
 * frame through the frame navigator. Brushes come from application resources and are reloaded on
 * every theme change, so only documents built after a change use the new colors. Build passes each
 * frame to WriteLine, which asks CreateSignature for the signature inlines and writes plain text
 * if that throws. A frame equal to the one to emphasize is made bold.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using System.Windows.Media;
using System.Windows.Interactivity;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.Themes;

namespace DebuggerShared.Visualizer.Exceptions
{
    /// <summary>
    /// Exported as one shared MEF instance, so the brushes and the theme subscription exist once
    /// per container.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StackTraceFlowDocumentBuilder
    {
        private readonly ExceptionFrameNavigator _frameNavigator;
        private readonly IRoslynServices _roslynServices;

        private Brush _classBrush;
        private Brush _methodBrush;
        private Brush _nonUserCodeBrush;
        private Brush _defaultBrush;

        [ImportingConstructor]
        public StackTraceFlowDocumentBuilder(ExceptionFrameNavigator frameNavigator, IRoslynServices roslynServices,
            IThemingManager themingManager)
        {
            // A failure is logged without UI rather than thrown, so composition goes on, though
            // later fields may stay unset.
            try
            {
                _roslynServices = roslynServices;
                _frameNavigator = frameNavigator;

                UpdateColorsByTheme();

                //Listening to theme change
                themingManager.ThemeChanged += (sender, args) =>
                {
                    UpdateColorsByTheme();
                };
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// A missing resource key reads as null, and the cast passes that null through to the brush
        /// field.
        /// </summary>
        private  void UpdateColorsByTheme()
        {
            //Getting current brush resources
            _classBrush = (Brush)Application.Current.Resources["StackTraceClassBrush"];
            _methodBrush = (Brush)Application.Current.Resources["StackTraceMethodBrush"];
            _nonUserCodeBrush = (Brush)Application.Current.Resources["StackTraceNonUserCodeBrush"];
            _defaultBrush = (Brush)Application.Current.Resources[ThemeResourcesText.MainTextForegroundBrushKey];
        }


        public FlowDocument Build(IEnumerable<StackTraceElement> frames, StackTraceElement frameToEmphasize = null)
        {
            var flowDocument = new FlowDocument
            {
                FontSize = 13,
                FontFamily = new FontFamily("Segoe UI")
            };
            var paragraph = new Paragraph();
            flowDocument.Blocks.Add(paragraph);

            foreach (var frame in frames)
            {
                // Records where this frame's inlines start, so only they are bolded and earlier
                // frames are not.
                var firstInlineIndex = paragraph.Inlines.Count;
                WriteLine(paragraph, frame);
                // This is object.Equals, so emphasis depends on StackTraceElement's own equality,
                // not on the comparer in this folder.
                if (frameToEmphasize != null && Equals(frame, frameToEmphasize))
                {
                    foreach (var inline in paragraph.Inlines.Skip(firstInlineIndex).ToList())
                    {
                        inline.FontWeight = FontWeights.Bold;
                    }
                }
                paragraph.Inlines.Add(new LineBreak());
            }
            flowDocument.PageWidth = 3000; //Prevent word wrap

            return flowDocument;
        }

        private IEnumerable<Inline> CreateSignature(StackTraceElement element)
        {
            // A frame that failed parsing, or whose type Roslyn cannot resolve, is shown as one
            // plain run in the non-user-code color.
            var type = _roslynServices.GetTypeSymbolByMetadataName(element.MethodType);
            if (!element.ParsedSuccessfuly || type == null)
            {
                return new[]
                {
                    new Run(element.MethodSignature)
                    {
                        Foreground = _nonUserCodeBrush
                    }
                };
            }

            return CreateSignatureWithClassAndMethodHyperlinks(element,  type);
        }

        /// <summary>
        /// Yields, in order: the namespace, a dot and name for each enclosing class level, the
        /// method or property name, and then the parameter list for methods only.
        /// </summary>
        private IEnumerable<Inline> CreateSignatureWithClassAndMethodHyperlinks(StackTraceElement element,
            ITypeSymbol type)
        {
            var namespaceName = type.ContainingNamespace.ToDisplayString();
            // Frames without a source file use the non-user-code color for both the namespace and
            // the parameters.
            var foreground = element.HasSourceFile ? _defaultBrush : _nonUserCodeBrush;
            yield return new Run(namespaceName)
            {
                Foreground = foreground
            };

            // Each dot position past the namespace length gives the signature prefix that ends
            // just before that dot, naming one class level. Prefixes that still end in a dot are
            // dropped.
            var fullClassNames = element.MethodSignature.IndicesOf(".", true)
                .Where(i => i > namespaceName.Length)
                .Select(i => element.MethodSignature.Substring(0, i))
                .Where(i => !i.EndsWith("."));
            foreach (var clazz in fullClassNames)
            {
                yield return new Run(".");
                yield return CreateTypeTextOrHyperlink(clazz);
            }

            var matchSymbol = FindMatchingSymbol(element, type);

            yield return new Run(".");
            yield return CreateTextOrHyperlink(matchSymbol, element.MethodOrPropertyName, _methodBrush);
            if (!element.IsProperty)
            {
                var parametersString = element.GetAllParamsIncludingParanthesis();
                yield return new Run(parametersString)
                {
                    Foreground = foreground
                };
            }
        }

        private Inline CreateTypeTextOrHyperlink(string clazz)
        {
            var classType = _roslynServices.GetTypeSymbolByMetadataName(clazz);
            // Only the last segment is displayed. When there is no dot, LastIndexOf returns -1 and
            // the whole string is kept.
            var name = clazz.Substring(clazz.LastIndexOf(".") + 1);
            return CreateTextOrHyperlink(classType, name, _classBrush);
        }

        private Inline CreateTextOrHyperlink(ISymbol symbol,
            string text, Brush brush)
        {
            // A link is made only when the symbol has at least one location in source. Symbols
            // found only in metadata fall back to colored text.
            if (symbol != null && symbol.Locations.Any(l => l.IsInSource))
            {
                return CreateHyperlinkWithUnderlineOnHover(text, brush, new RoutedEventHandler((a, b) =>
                {
                    VisualStudioNavigation.GoToSymbolLocation(symbol);
                }));
            }

            return new Run(text)
            {
                Foreground = brush
            };
        }

        private static Hyperlink CreateHyperlinkWithUnderlineOnHover(string text, Brush brush, Delegate onClick)
        {
            var hyperlink = new Hyperlink();
            // The cast with 'as' gives a null style if the resource is missing.
            var style = Application.Current.Resources["MainHyperlinkStyle"] as Style;
            hyperlink.Style = style;
            if (brush != null)
            {
                hyperlink.Foreground = brush;
            }
            hyperlink.Inlines.Add(text);

            Interaction.GetBehaviors(hyperlink).Add(new UnderlineOnHoverBehavior());
            hyperlink.AddHandler(Hyperlink.ClickEvent, onClick);
            return hyperlink;
        }

        private static ISymbol FindMatchingSymbol(StackTraceElement element, ITypeSymbol type)
        {
            var members = type.GetMembers(element.MethodOrPropertyName);

            // Takes the first candidate that MatchSymbolsToFrame keeps among the members with that
            // name. If none is kept it returns null, and the name is then shown as plain text.
            return element.MatchSymbolsToFrame(members).FirstOrDefault();
        }

        private void WriteLine(Paragraph paragraph, StackTraceElement frame)
        {
            // Any exception while building the signature or file link is logged, and the raw
            // signature is appended as text instead.
            try
            {
                paragraph.Inlines.AddRange(CreateSignature(frame));
                if (frame.HasSourceFile)
                {
                    paragraph.Inlines.Add(" in ");
                    var hyperlink = CreateHyperlink(frame);
                    paragraph.Inlines.Add(hyperlink);
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Failed on {frame.MethodSignature}", ex);
                paragraph.Inlines.Add(frame.MethodSignature);
            }
        }
        private Hyperlink CreateHyperlink(StackTraceElement element)
        {
            var navigationAction = new RoutedEventHandler((sender, args) =>
            {
                _frameNavigator.NavigateToFrame(element);
            });
            var linkText = Path.GetFileName(element.SourceFile) ?? string.Empty;
            if (element.LineNumber.HasValue)
            {
                linkText += ": line: " + element.LineNumber;
            }

            // A null brush leaves the foreground that the hyperlink style sets.
            return CreateHyperlinkWithUnderlineOnHover(linkText, null, navigationAction);
        }

    }

    /// <summary>
    /// Clears decorations on attach so the hyperlink starts without an underline. The underline is
    /// added on mouse enter and cleared on leave, and both handlers are removed on detach.
    /// </summary>
    class UnderlineOnHoverBehavior : Behavior<Hyperlink>
    {
        protected override void OnAttached()
        {
            AssociatedObject.TextDecorations = new TextDecorationCollection();
            AssociatedObject.MouseEnter += OnMouseEnter;
            AssociatedObject.MouseLeave += OnMouseLeave;
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            AssociatedObject.TextDecorations.Clear();
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs mouseEventArgs)
        {
            AssociatedObject.TextDecorations.Add(TextDecorations.Underline);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseEnter -= OnMouseEnter;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }
    }
}
