// A stand-in for ITextBuffer.GetRelatedDocuments from Roslyn's EditorFeatures.Text, which NuGet
// doesn't serve here: the documents of the Visual Studio workspaces whose file is the one the
// buffer holds.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;

namespace Microsoft.CodeAnalysis.Text
{
    public static class Extensions
    {
        public static IEnumerable<Document> GetRelatedDocuments(this ITextBuffer buffer)
        {
            if (buffer == null || !buffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument textDocument))
            {
                return Enumerable.Empty<Document>();
            }
            return VisualStudioWorkspace.All
                .Select(w => w.CurrentSolution)
                .SelectMany(s => s.GetDocumentIdsWithFilePath(textDocument.FilePath).Select(s.GetDocument))
                .Where(d => d != null)
                .ToList();
        }
    }
}
