/*
 * Describes one item shown in the editor margin: the document and line it belongs to, its icon,
 * the modes it is offered in and its menu entries.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;

namespace DebuggerShared.QuickActions {
    public class MarginItem {
        public MarginItem( IEnumerable<MenuItemViewModel> viewModels ) {
            // OrderByDescending is deferred, so the entries are re-sorted by Priority, highest
            // first, each time the sequence is enumerated.
            MenuItemViewModels = viewModels.OrderByDescending(vm=>vm.Priority);
        }

        public int Priority {
            get;
            set;
        }

        public int LineNumber {
            get;
            set;
        }

        public string DocumentFullPath {
            get;
            set;
        }

        public virtual string IconUri {
            get;
            set;
        }

        public VisualStudioMode AvailableInModes {
            get;
            set;
        }

        public IEnumerable<MenuItemViewModel> MenuItemViewModels {
            get;
            set;
        }
    }
}
