/*
 * Pools WPF views for adornments: derived classes build views and view models, callers draw views
 * from the pool, and Cleanup disposes a view's data context before returning the view for reuse.
 */
using System;
using System.Windows;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Identifier
{
    public abstract class AdornmentFactory
    {
        private readonly ObjectPool<FrameworkElement> _pool;

        protected abstract FrameworkElement CreateView();

        protected AdornmentFactory()
        {
            // Capacity is 25, or 0 when CacheAdornmentViews is overridden to false; that override
            // runs during base construction, before any derived fields are set.
            _pool = new ObjectPool<FrameworkElement>(CreateView, CacheAdornmentViews ? 25 : 0);
        }
        protected virtual bool CacheAdornmentViews => true;
        protected FrameworkElement CreateViewOrGetFromPool()
        {
            return _pool.GetObject();
        }

        protected void Cleanup(FrameworkElement fwe)
        {
            var disposable = fwe.DataContext as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            fwe.DataContext = null;
            _pool.PutObject(fwe);
        }
        protected abstract ObservableObject CreateViewModel(VisualizationTarget visualizationTarget);
    }
}
