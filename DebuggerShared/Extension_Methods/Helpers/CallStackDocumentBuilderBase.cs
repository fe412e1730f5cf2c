/*
 * Builds a WPF FlowDocument that shows a sequence of stack frames, one line per frame. Each line
 * shows the namespace, the enclosing classes and the method name, coloured with theme brushes, and
 * a class or method becomes a clickable hyperlink when Roslyn finds its symbol in source. Build
 * walks the frames and calls the overridable WriteLine, which by default adds the inlines from
 * CreateSignature. CreateSignature resolves the frame's declaring type through IRoslynServices and
 * returns either one plain run or the split, linked signature. The four brushes are shared state:
 * they are read from application resources at construction and read again on every theme change.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Themes;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using DebuggerShared.Visualizer.Exceptions;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;
using DebuggerShared.Services.ErrorNotification;
using System.Windows.Interactivity;

namespace DebuggerShared.Extension_Methods.Helpers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public abstract class CallStackDocumentBuilderBase<T> where T : AbstractStackFrame
    {
        /// <summary>
        /// Assigned only after the brushes load, so if reading the resources throws, this stays
        /// null and the error is only logged.
        /// </summary>
        private readonly IRoslynServices _roslynServices;
        /// <summary>
        /// Class-name brush; it and the three brushes below are replaced together by
        /// UpdateColorsByTheme.
        /// </summary>
        private System.Windows.Media.Brush _classBrush;
        private System.Windows.Media.Brush _methodBrush;
        private System.Windows.Media.Brush _nonUserCodeBrush;
        private System.Windows.Media.Brush _defaultBrush;

        /// <summary>
        /// Called when a method-name link stands for more than one matching source symbol; the
        /// derived class decides how to offer the choice, for example through OpenPopUp.
        /// </summary>
        protected abstract void OnHyperlinkClicked(IList<ISymbol> symbols);

        /// <summary>
        /// Exported as a shared MEF part. Any exception here is logged and swallowed, so the part
        /// is still created but may have no Roslyn services or theme subscription.
        /// </summary>
        [ImportingConstructor]
        public CallStackDocumentBuilderBase(IRoslynServices roslynServices, IThemingManager themingManager)
        {
            try
            {
                UpdateColorsByTheme();
                _roslynServices = roslynServices;

                // Only documents built after a theme change get the new colours, since existing
                // runs keep the brush objects they were given.
                themingManager.ThemeChanged += (sender, args) => UpdateColorsByTheme();
            }
            catch (Exception error)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Erorr in MEF ctor", error);
            }
        }

        /// <summary>
        /// A missing resource key yields null; CreateHyperlinkWithUnderlineOnHover skips a null
        /// brush and keeps the hyperlink's default foreground.
        /// </summary>
        private void UpdateColorsByTheme()
        {
            _classBrush = (System.Windows.Media.Brush) (Application.Current.Resources["StackTraceClassBrush"]);
            _methodBrush = (System.Windows.Media.Brush) (Application.Current.Resources["StackTraceMethodBrush"]);
            _nonUserCodeBrush = (System.Windows.Media.Brush) (Application.Current.Resources["StackTraceNonUserCodeBrush"]);
            _defaultBrush = (System.Windows.Media.Brush) (Application.Current.Resources["DataTipTextBrush"]);
        }

        /// <summary>
        /// Any onClick delegate must match the Click routed event's handler type, such as
        /// RoutedEventHandler, or WPF's AddHandler rejects it.
        /// </summary>
        protected static Hyperlink CreateHyperlinkWithUnderlineOnHover(string text, System.Windows.Media.Brush brush,
            Delegate onClick = null)
        {
            var hyperlink = new Hyperlink();
            if (brush != null)
            {
                hyperlink.Foreground = brush;
            }

            hyperlink.Inlines.Add(text);
            Interaction.GetBehaviors(hyperlink).Add(new UnderlineOnHoverBehavior());
            if (onClick != null)
            {
                hyperlink.AddHandler(Hyperlink.ClickEvent, onClick);
            }

            return hyperlink;
        }

        /// <summary>
        /// All frames go into one paragraph separated by line breaks, so the document has a single
        /// block; an empty sequence gives one empty paragraph.
        /// </summary>
        public FlowDocument Build(IEnumerable<T> frames, T frameToEmphasize = default(T))
        {
            var flowDocument = new FlowDocument {FontSize = 12};
            var mainParagraph = new Paragraph();
            flowDocument.Blocks.Add(mainParagraph);

            foreach (T frame in frames)
            {
                WriteLine(mainParagraph, frame);
                mainParagraph.Inlines.Add(new LineBreak());
            }
            return flowDocument;
        }

        /// <summary>
        /// Keeps members with the frame's method or property name that are declared in source, then
        /// lets the frame narrow them; for example, overloads Run(int) and Run(string) both pass
        /// the name filter.
        /// </summary>
        private static IList<ISymbol> FindMatchingSymbols(T element, ITypeSymbol type)
        {
            var memberSymbols = type.GetMembers(element.MethodOrPropertyName)
                                        .Where(s => s.Locations.Any(l => l.IsInSource));
            return element.MatchSymbolsToFrame(memberSymbols);
        }

        /// <summary>
        /// The type lookup runs before the parse check. A failed parse or a type unknown to Roslyn
        /// falls back to the whole signature as one non-user-code run.
        /// </summary>
        protected IEnumerable<Inline> CreateSignature(T element)
        {
            var type = _roslynServices.GetTypeSymbolByMetadataName(element.MethodType);
            if (!element.ParsedSuccessfuly || type == null)
            {
                return new Run[]{new Run(element.MethodSignature) { Foreground = _nonUserCodeBrush }};
            }
            return CreateSignatureWithClassAndMethodHyperlinks(element, type);
        }

        /// <summary>
        /// Iterator method, so the runs and their Roslyn lookups are produced only when the caller
        /// enumerates. The namespace is coloured as user code only if it has a source location.
        /// </summary>
        private IEnumerable<Inline> CreateSignatureWithClassAndMethodHyperlinks(T element, ITypeSymbol type)
        {
            var namespaceName = type.ContainingNamespace.ToDisplayString();
            System.Windows.Media.Brush runBrush = type.ContainingNamespace.Locations.Any(l => l.IsInSource)
                                                         ? _defaultBrush
                                                         : _nonUserCodeBrush;
            yield return new Run(namespaceName) { Foreground = runBrush};

            // classes
            var indices = element.MethodSignature.IndicesOf(".", true);
            var indicesForClassNames = from i in indices
                                       where i > namespaceName.Length
                                       select element.MethodSignature.Substring(0, i);
            var classNames = indicesForClassNames.Where(i => !i.EndsWith("."));
            foreach (var clazz in classNames)
            {
                yield return new Run(".");
                yield return CreateTypeTextOrHyperlink(clazz);
            }

            // method name
            var matchSymbol = FindMatchingSymbols(element, type);
            yield return new Run(".");
            if (matchSymbol.Count > 1)
            {
                var methodNameHyperlink = CreateHyperlinkWithUnderlineOnHover(element.MethodOrPropertyName, _methodBrush);
                RoutedEventHandler hyperlinkClicked = (a, b) => OnHyperlinkClicked(matchSymbol);
                methodNameHyperlink.AddHandler(Hyperlink.ClickEvent, hyperlinkClicked);
                yield return methodNameHyperlink;
            }
            else
            {
                yield return CreateTextOrHyperlink(matchSymbol.FirstOrDefault(), element.MethodOrPropertyName, _methodBrush);
                if (element.IsProperty == false)
                {
                    var paramsString = element.GetAllParamsIncludingParanthesis();
                    yield return new Run(paramsString) {Foreground = runBrush};
                }
            }
        }

        /// <summary>
        /// Places the popup at the current screen mouse position with a 1x1 placement rectangle and
        /// returns it already open.
        /// </summary>
        protected Popup OpenPopUp(IList<ISymbol> symbols)
        {
            var sf = new StackFramePopup
            {
                DataContext = new StackFramePopupViewModel(symbols)
            };
            sf.PlacementRectangle = new Rect(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y, 1, 1);
            sf.IsOpen = true;
            return sf;
        }

        /// <summary>
        /// Resolves a prefix such as "A.B.Outer" to a type symbol but shows only its last segment,
        /// "Outer".
        /// </summary>
        private Inline CreateTypeTextOrHyperlink(string clazz)
        {
            var symbol = _roslynServices.GetTypeSymbolByMetadataName(clazz);
            var text = clazz.Substring(clazz.LastIndexOf(".") + 1);
            return CreateTextOrHyperlink(symbol, text, _classBrush);
        }

        /// <summary>
        /// Links to the symbol's source location only when it has one; a null symbol or one outside
        /// source gives a plain coloured run.
        /// </summary>
        private Inline CreateTextOrHyperlink(ISymbol symbol, string text, System.Windows.Media.Brush brush)
        {
            if (symbol != null && symbol.Locations.Any(l => l.IsInSource))
            {
                return CreateHyperlinkWithUnderlineOnHover(text, brush, 
                    new RoutedEventHandler((a, b) => VisualStudioNavigation.GoToSymbolLocation(symbol)));
            }

            return new Run(text) { Foreground = brush };
        }

        /// <summary>
        /// Override to add content around a frame's signature; Build appends the line break after
        /// each call.
        /// </summary>
        protected virtual void WriteLine(Paragraph paragraph, T frame)
        {
            paragraph.Inlines.AddRange(CreateSignature(frame));
        }
    }
}
