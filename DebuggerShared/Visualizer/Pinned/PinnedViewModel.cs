/*
 * Holds the rows of one pinned container. Each row is a sequence of data values, and rows are
 * matched by the InternalName of any value they contain. CloseCommand asks the controller to drop
 * this container by ContainerId. At the end of a debugging session, single-value rows that hold a
 * DebugValue are swapped for PlaceHolderValue wrappers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Pinned
{
    public class PinnedViewModel : ObservableObject
    {
        private ObservableCollection<IEnumerable<IDataValue>> _values;
        private readonly PinnedVisualizationController _controller;
        private RelayCommand _closeCommand;

        public PinnedViewModel(PinnedVisualizationController controller, string containerID)
        {
            _controller = controller;
            ContainerId = containerID;
        }

        /// <summary>
        /// The collection is created lazily on first access, so Values is never null to callers.
        /// </summary>
        public ObservableCollection<IEnumerable<IDataValue>> Values
            => _values ?? (_values = new ObservableCollection<IEnumerable<IDataValue>>());

        /// <summary>
        /// The controller reassigns this on every AddValue, and CloseCommand reads it when it runs,
        /// not when the command is created.
        /// </summary>
        public string ContainerId { get; set; }

        public RelayCommand CloseCommand
        {
            get
            {
                // The command is built once and cached, so every binding shares the same instance.
                return _closeCommand ?? (_closeCommand = new RelayCommand(e =>
                                                                          {
                                                                              _controller.RemoveContainer(ContainerId);
                                                                          }));
            }
        }

        public void RemoveValue(IDataValue data)
        {
            IEnumerable<IDataValue> existingValue = FindValue(data);
            // If no row matches, FindValue yields null and Remove finds nothing to remove.
            Values.Remove(existingValue);
        }

        public bool HasValue(IDataValue data)
        {
            return FindValue(data) != null;
        }

        private IEnumerable<IDataValue> FindValue(IDataValue data)
        {
            // Returns the first row that contains any value with the same InternalName as data, or
            // null if there is none.
            return Values.FirstOrDefault(t => t.FirstOrDefault(d => IsRepresentingSameDebugValue(d, data)) != null);
        }

        public static bool IsRepresentingSameDebugValue(IDataValue a, IDataValue b)
        {
            // Two nulls are not considered the same value; both sides must be non-null and their
            // InternalName must be equal.
            return a != null && b != null && a.InternalName == b.InternalName;
        }

        public void TurnValuesToPlaceholders()
        {
            // The converted rows are captured before the collection is cleared, so clearing does
            // not lose the data being re-added.
            var newValues = _values.Select(TurnIntoPlaceholder).ToList();

            for (var i = 0; i < _values.Count; i++)
            {
                // need to make sure the list view rerenders each item.
                _values.Clear();
                _values.AddRange(newValues);
            }
        }

        private IEnumerable<IDataValue> TurnIntoPlaceholder(IEnumerable<IDataValue> oldValue)
        {
            // Only rows with exactly one value are converted; any other row is returned as the
            // same instance.
            if (oldValue.Count() != 1)
                return oldValue; // might be a object tool that has by default more than one value.

            return new IDataValue[] {TurnIntoPlaceholder(oldValue.Single())};
        }

        private IDataValue TurnIntoPlaceholder(IDataValue val)
        {
            // Values that are not DebugValue instances are kept as they are. For example, a row
            // [d] with d a DebugValue becomes [PlaceHolderValue(d)].
            var debugValue = val as DebugValue;
            if (debugValue == null)
                return val;

            return new PlaceHolderValue(debugValue);
        }
    }
}
