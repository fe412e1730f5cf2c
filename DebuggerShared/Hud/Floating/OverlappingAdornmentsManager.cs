/*
 * Groups every FloatingAdornmentManager of one text view, so collision checks and repositioning
 * cover all floating layers on that view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.Hud.Floating
{
    internal class OverlappingAdornmentsManager
    {
        private readonly List<FloatingAdornmentManager> _adornmentManagers = new List<FloatingAdornmentManager>();

        public IEnumerable<FloatingAdornmentManager> AdornmentManagers
        {
            get { return _adornmentManagers; }
        }

        public void AddManager(FloatingAdornmentManager adornmentManager)
        {
            _adornmentManagers.Add(adornmentManager);
        }

        public Dictionary<ITrackingSpan, FloatingAdornmentManager.FloatingAdornmentEntry> GetAdornments()
        {
            var tempAdornments = new Dictionary<ITrackingSpan, FloatingAdornmentManager.FloatingAdornmentEntry>();
            // Builds a fresh merged dictionary on each call through AddRange, so callers see every
            // manager's entries as they stand at that moment.
            _adornmentManagers.ForEach(am => tempAdornments.AddRange(am.Adornments));
            return tempAdornments;
        }

        public void UpdateAllAdornment(object sender, EventArgs e)
        {
            // Walks a copy of the list and has each manager reposition its adornments.
            _adornmentManagers.ToList().ForEach(a => a.PositionAdornments());
        }
    }
}
