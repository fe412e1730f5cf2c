/*
 * Maps analysis targets to the editor views that show their files and hands each view its share.
 * Visualize builds a payload for each target with CreatePayload. It then groups the targets by the
 * open view found through OpenTextViewCollection's file-name indexer. Each group goes to the
 * per-view visualization that the provider creates on first use. Clear does the same grouping
 * without payloads. Targets whose file has no open view are dropped, so nothing is drawn or
 * cleared for them.
 */
using System.Collections.Immutable;
using System.Linq;
using DebuggerShared.Extension_Methods;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// Subclasses choose the payload and the provider supplies the per-view object that receives
    /// it, so one instance serves every open view.
    /// </summary>
    public abstract class HudVisualization<TPayload> : IHudVisualization
    {
        private readonly OpenTextViewCollection _openTextViewCollection;
        private readonly TextViewVisualizationProvider<TPayload> _visualizationProvider;
        protected HudVisualization(
            OpenTextViewCollection openTextViewCollection, TextViewVisualizationProvider<TPayload> visualizationProvider)
        {
            _openTextViewCollection = openTextViewCollection;
            _visualizationProvider = visualizationProvider;
        }

        public void Visualize(System.Collections.Generic.IEnumerable<VisualizationTarget> targets)
        {
            var payloadDictionary = 
                targets.ToImmutableDictionary(t => t, CreatePayload);

            // ToLookup accepts the null key that the indexer returns for a file with no open view;
            // the Where filter removes that group before GetOrCreateVisualization would be handed
            // a null view.
            var hudVisualizationByTextView = payloadDictionary
                .ToLookup(t => _openTextViewCollection[t.Key.FilePath], t => t).Where(g => g.Key!=null);
            
            foreach (var g in hudVisualizationByTextView)
            {
                _visualizationProvider.GetOrCreateVisualization(g.Key).Visualize(g);
            }
        }

        public void Clear(System.Collections.Generic.IEnumerable<VisualizationTarget> targets)
        {
            // A file open in no text view has no key: skip its targets.
            var hudVisualizationByTextView = targets.ToLookup(t => _openTextViewCollection[t.FilePath], t => t).Where(g=>g.Key!=null);
            foreach (var g in hudVisualizationByTextView)
            {
                
                _visualizationProvider.GetOrCreateVisualization(g.Key).Clear(g);
            }
        }

        protected abstract TPayload CreatePayload(VisualizationTarget target);

        public void ClearAll()
        {
            // Runs over every tracked view, creating an empty visualization for any view that
            // never had one before clearing it.
            _openTextViewCollection.Select(_visualizationProvider.GetOrCreateVisualization).ForEach(t=>t.ClearAll());
        }
    }
}
