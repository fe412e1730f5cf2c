/*
 * A decorator that measures its child while the nearest ListView above it, or else the first
 * ListView below it, has its UseCache flag switched on, then puts back the flag's previous value.
 */
using System.Windows;
using System.Windows.Controls;
using AutoSizingGridView.Helpers;

namespace AutoSizingGridView
{
    public class AutoSizingGridViewCacheHelper : Decorator
    {
        private ListView _listViewAncestor;

        private ListView ListViewAncestor
        {
            get
            {
                return _listViewAncestor ??
                       (_listViewAncestor = VisualTreeHelpers.TryFindParent<ListView>(this) ?? VisualTreeHelpers.FindFirstChild<ListView>(this));
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var listView = ListViewAncestor;
            if (listView == null)
            {
                return base.MeasureOverride(constraint);
            }

            // The prior value is saved and written back, so a flag that was already on, as during
            // a gripper drag, stays on after this measure.
            var originalUseCache = listView.GetUseCache();
            listView.SetUseCache(true);
            var result = base.MeasureOverride(constraint);
            listView.SetUseCache(originalUseCache);

            return result;
        }


    }
}
