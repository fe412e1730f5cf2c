/*
 * Looks up a WPF text view by file name through an indexer.
 */
namespace SolvaVex.Infrastructure.Common.Services
{
    using Microsoft.VisualStudio.Text.Editor;

    public interface IOpenTextViewCollection
    {
        IWpfTextView this[string fileName] { get; }
    }
}
