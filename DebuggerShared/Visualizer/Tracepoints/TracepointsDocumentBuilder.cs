/*
 * Specialises the call-stack document builder for tracepoint stack frames. A hyperlink click opens
 * a symbol popup and sets ShouldPopupStayOpen on the tracepoints window view model while it is
 * open.
 */
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Tracepoints;

namespace DebuggerShared.Visualizer.TracePoints
{
    public class TracepointsDocumentBuilder : DebuggerShared.Extension_Methods.Helpers.CallStackDocumentBuilderBase<TracepointStackFrame>
    {
        private readonly TracepointsWindowViewModel _tracepointsWindowViewModel;

        public TracepointsDocumentBuilder(IRoslynServices roslynServices, IThemingManager themingManager, TracepointsWindowViewModel tracepointsWindowViewModel) : base(roslynServices, themingManager)
        {
            _tracepointsWindowViewModel = tracepointsWindowViewModel;
        }

        protected override void OnHyperlinkClicked(System.Collections.Generic.IList<ISymbol> symbols)
        {
            // Set before the popup opens and cleared only from its Closed handler, so the flag
            // stays true for exactly as long as the symbol popup is shown.
            _tracepointsWindowViewModel.ShouldPopupStayOpen = true;
            
            OpenPopUp(symbols)
                .Closed += (sender, args) => _tracepointsWindowViewModel.ShouldPopupStayOpen = false;
           
        }
    }
}
