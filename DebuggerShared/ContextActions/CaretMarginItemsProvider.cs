/*
 * Shows a single quick-actions icon in the editor margin on the caret's line, driven by the events
 * of CaretContextFinder. A created context marks the item visible, rebuilds it through the base
 * provider's menu item builders with an icon chosen by debugger mode, and announces the changed
 * line. A destroyed context hides the item once and clears the exception margin item.
 * GetMarginItems returns the item only for the matching file and line range, and only when it has
 * menu entries. Theme changes ask the finder to rebuild, so the icon is recreated.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.Actions;
using DebuggerShared.ContextActions.Exceptions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using EnvDTE;

namespace DebuggerShared.ContextActions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    class CaretMarginItemsProvider : ContextActionsProvider<CaretContextData>, IMarginItemsProvider
    {
        private MarginItem _caretMarginItem;
        private readonly CaretContextFinder _contextFinder;
        private IThemingManager _themingManager;
        private readonly ExceptionsMarginItemProvider _exceptionMarginItem;
        /// <summary>
        /// Priority given to every caret margin item this provider creates.
        /// </summary>
        private const int Priority = 1000;
        /// <summary>
        /// Whether the item should be shown; GetMarginItems checks it first, and the destroy
        /// handler uses it to raise a change only once per shown item.
        /// </summary>
        private bool _caretMarginItemVisible;

        [ImportingConstructor]
        public CaretMarginItemsProvider([ImportMany] IEnumerable<IMenuItemBuilder<CaretContextData>> menuItemBuilders, CaretContextFinder contextFinder,
            IThemingManager themingManager, ExceptionsMarginItemProvider exceptionMarginItem) : base(menuItemBuilders)
        {
            try
            {

                _contextFinder = contextFinder;
                _themingManager = themingManager;
                _exceptionMarginItem = exceptionMarginItem;
                // Placeholder with no menu entries until the first caret context replaces it.
                _caretMarginItem = new IconChangingMarginItem(Enumerable.Empty<MenuItemViewModel>())
                {
                    IconUri = "QuickActions"
                };
                _contextFinder.ContextCreated += OnCaretContextCreated;
                _contextFinder.ContextDestroyed += OnCaretContextDestroyed;
                _themingManager.ThemeChanged += ThemingManagerOnThemeChanged;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void ThemingManagerOnThemeChanged(object sender, ThemeChangedEventArgs themeChangedEventArgs)
        {
            _contextFinder.ForceUpdate();
        }

        private void OnCaretContextDestroyed(object sender, System.EventArgs eventArgs)
        {
            if (_caretMarginItemVisible)
            {
                _caretMarginItemVisible = false;
                _exceptionMarginItem.Clear();
                RaiseMarginItemsChanged();
            }
        }

        private void OnCaretContextCreated(object sender, CaretContextChangedEventArgs e)
        {
            try
            {
                _caretMarginItemVisible = true;
                HandleCaretAppeared(e);
                RaiseMarginItemsChanged();
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error occurred due to caret movement: " + exception, exception);
            }
        }

        private void RaiseMarginItemsChanged()
        {
            // Reports a one-line span at the item's line, so on destroy the line of the last shown
            // item is the one that gets redrawn.
            var rangeCollection = new NormalizedLineSpanCollection(new[] {new Microsoft.VisualStudio.Text.Span(_caretMarginItem.LineNumber, 1) });
            MarginItemsChanged(this, new MarginItemsChangedEventArgs(_caretMarginItem.DocumentFullPath, rangeCollection));
        }

        private void HandleCaretAppeared(CaretContextChangedEventArgs e)
        {
            _caretMarginItem = CreateIconChangingMarginItem(e.Context, Priority, e.Context.CaretLocation.Line, e.Context.CurrentFileFullPath,
                GetRegularQuickActionIcon(e), VisualStudioMode.All);
        }

        public IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Microsoft.VisualStudio.Text.Span lines)
        {
            // An item with no menu entries is never returned, so a caret position that offers no
            // actions shows no icon.
            if (_caretMarginItemVisible && _caretMarginItem.DocumentFullPath.IsSameFileName(documentFullPath) &&
                lines.Contains(_caretMarginItem.LineNumber) && _caretMarginItem.MenuItemViewModels.Any())
            {
                yield return _caretMarginItem;
            }
        }

        public event System.EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged = delegate { };
        public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection)
        {
        }

        private string GetRegularQuickActionIcon(CaretContextChangedEventArgs e)
        {
            // Break mode gets the debugging icon; every other mode uses the regular one.
            return e.Context.Mode != dbgDebugMode.dbgBreakMode ? "QuickActions" : "QuickActions_DebuggingFlat";
        }
    }
}
