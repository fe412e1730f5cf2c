using System;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Collections.Generic;
#if INTEGRATION
using ClrPrivateHelpers;
#else
using System.ComponentModel.Composition;

#endif

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TextMarkerHelper
    {
        private readonly OpenTextViewCollection _openTextViews;

        [ImportingConstructor]
        public TextMarkerHelper(OpenTextViewCollection openTextViews)
        {
            try
            {
                _openTextViews = openTextViews;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public IEnumerable<IVsTextLineMarker> GetTextMarkersOverlappingExpression(SyntaxNodeOrToken syntaxNode)
        {
            var textSpan = GetVSTextSpan(syntaxNode);

            var textView = GetView(syntaxNode);
            if (textView == null)
            {
                return Enumerable.Empty<IVsTextLineMarker>();
            }

            return textView.GetTextMarkers(textSpan);
        }

        private IVsTextView GetView(SyntaxNodeOrToken syntaxNode)
        {
            var wpfTextView = _openTextViews[syntaxNode.SyntaxTree.FilePath];
            if (wpfTextView == null)
            {
                return null;
            }
            return VisualStudioServices.VsEditorAdaptersFactoryService
                                       .GetViewAdapter(wpfTextView);
        }

        private static TextSpan GetVSTextSpan(SyntaxNodeOrToken syntaxNode)
        {
            var codeRange = syntaxNode.GetCodeRange();
            return new TextSpan
                           {
                               iEndIndex = codeRange.EndColumn - 1,
                               iEndLine = codeRange.EndLine - 1,
                               iStartIndex = codeRange.BeginColumn - 1,
                               iStartLine = codeRange.BeginLine - 1
                           };
        }
    }
}
