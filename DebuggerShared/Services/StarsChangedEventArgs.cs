/*
 * Carries a star toggle on an object path, with the new star state and the watch tree where the
 * change began. Expression and state are fixed at construction, while the originating tree can be
 * reassigned.
 */
using System;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Services
{
    public class StarsChangedEventArgs : System.EventArgs
    {
        public ObjectPath Expression { get; }
        public bool NewStarStatus { get; }
        public IWatchTree OriginatingTree { get; set; }

        public StarsChangedEventArgs(ObjectPath expression, bool newStarStatus, IWatchTree originatingTree)
        {
            Expression = expression;
            NewStarStatus = newStarStatus;
            OriginatingTree = originatingTree;
        }
    }
}
