/*
 * Provides a QuickGraph edge between two boolean vertices that carries a string ID and raises
 * PropertyChanged when that ID changes, so bound graph views can update. The debugger display
 * shows the source and target IDs.
 */
using System.ComponentModel;
using System.Diagnostics;
using GraphSharp.Controls;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using QuickGraph.Serialization;
using QuickGraph.Algorithms;
using QuickGraph;


namespace DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph
{
    /// <summary>
    /// This shows the endpoint vertices' IDs, not this edge's own ID.
    /// </summary>
    [DebuggerDisplay("{Source.ID} -> {Target.ID}")]
    public class BooleanGraphEdge : Edge<BooleanVertex>, INotifyPropertyChanged
    {
        private string id;

        public string ID
        {
            get{ return id; }
            set
            {
                id = value;
                NotifyPropertyChanged("ID");
            }
        }

        public BooleanGraphEdge(string id, BooleanVertex source, BooleanVertex target)
               : base(source, target)
        {
            // The ID is assigned through the property, but no handler can be attached during
            // construction, so no notification is seen here.
            ID = id;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="info">The info.</param>
        private void NotifyPropertyChanged(string info)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
