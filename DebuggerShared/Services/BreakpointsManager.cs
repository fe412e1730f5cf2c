/*
 * Tracks breakpoints in a dictionary that stays in step with a breakpoint service. New and updated
 * breakpoints are sent to the service, and the service's added and deleted callbacks rebuild
 * BreakpointInfo records and raise added, updated or deleted events. AddOrUpdateBreakpoint reads
 * its result back from the dictionary, so the entry must already be there when the service call
 * returns. Setter breakpoints always get a new GUID and take their target type from any setter
 * breakpoint already at the same location.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Shared.Extensions;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;
using SolvaVex.Infrastructure.Common;

#endregion

namespace DebuggerShared.Services
{
    /// <summary>
    /// Shared creation means one instance per MEF container, so every importer sees the same
    /// breakpoint dictionary.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BreakpointsManager : BreakpointsManagerBase<BreakpointInfo>
    {
        /// <summary>
        /// Passed to the base constructor together with the service, the helper and the Roslyn
        /// services.
        /// </summary>
        protected const string BreakpointMarker = "SolvaVexBreakpoint";

        [ImportingConstructor]
        public BreakpointsManager(IRoslynServices roslynServices, BreakpointsService service,  BreakpointOnPropertyHelper helper) : base(BreakpointMarker, service, helper, roslynServices)
        {
        }

        public BreakpointInfo AddSetterBreakpoint([NotNull] BreakpointLocation location, [NotNull] SetterBreakpointAdditionalData additionalData)
        {
            if (location == null)
                throw new ArgumentNullException("location");
            if (additionalData == null)
                throw new ArgumentNullException("additionalData");

            InitializeSetterBreakpointData(location, additionalData);

            // A new GUID on every call means this path always adds a breakpoint and never updates
            // one.
            return AddOrUpdateBreakpoint(Guid.NewGuid(), location, additionalData, additionalData.UserDefinedCondition);
        }

        /// <summary>
        /// Calling again with the same guid replaces that breakpoint. The condition is composed
        /// from the additional data and the given condition, and the hit-count enum is stored as an
        /// int.
        /// </summary>
        public BreakpointInfo AddOrUpdateBreakpoint(Guid guid, BreakpointLocation location, BreakpointInfoAdditionalDataBase additionalData, string condition = null, string filterBy = null, int hitCount= 0, dbgHitCountType hitCountType = dbgHitCountType.dbgHitCountTypeNone)
        {
            var breakpointIdentifier = new BreakpointIdentifier(Tag, guid);
            var debuggerBreakpoint = new DebuggerBreakpointInfo(breakpointIdentifier)
            {
                Location = location,
                AdditionalData = additionalData,
                Condition = ComposeCondition(additionalData,condition),
                BreakWhenHit = true,
                Enabled = true,
                FilterBy = filterBy,
                HitCountTarget = hitCount,
                HitCountType = (int) hitCountType
            };
            Service.AddOrUpdateBreakpoint(debuggerBreakpoint);

            return _breakpoints[breakpointIdentifier];
        }

        /// <summary>
        /// Copies only BreakpointTargetType from an existing breakpoint at this location, and only
        /// when that breakpoint carries setter data; otherwise additionalData is left unchanged.
        /// </summary>
        private void InitializeSetterBreakpointData(BreakpointLocation location, SetterBreakpointAdditionalData additionalData)
        {
            var existingBreakpointInfo = GetBreakpointOnLocation(location);
            if (existingBreakpointInfo == null)
                return;

            var setterAdditionalData = existingBreakpointInfo.AdditionalData as SetterBreakpointAdditionalData;
            if (setterAdditionalData == null)
                return;

            additionalData.BreakpointTargetType = setterAdditionalData.BreakpointTargetType;
        }

        /// <summary>
        /// Both branches store the rebuilt record. The only difference is the event: an update also
        /// passes along the previous record.
        /// </summary>
        public override void OnBreakpointAdded(DebuggerBreakpointInfo bp)
        {
            var bpInfo = BuildInfo(bp);

            BreakpointInfo existingBreakpoint;
            if (_breakpoints.TryGetValue(bp.Identifier, out existingBreakpoint))
            {
                _breakpoints[bpInfo.Identifier] = bpInfo;
                RaiseUpdated(bpInfo, existingBreakpoint);
            }
            else
            {
                _breakpoints[bpInfo.Identifier] = bpInfo;
                RaiseAdded(bpInfo);
            }
        }

        public override void OnBreakpointDeleted(DebuggerBreakpointInfo bp)
        {
            BreakpointInfo existingBreakpoint;
            // Breakpoints this manager does not track are ignored, so their deletion raises no
            // event.
            if (!_breakpoints.TryGetValue(bp.Identifier, out existingBreakpoint))
            {
                return;
            }

            _breakpoints.Remove(bp.Identifier);
            RaiseDeleted(existingBreakpoint);
        }

        /// <summary>
        /// Copies only the location, actual location, additional data and enabled state into the
        /// record.
        /// </summary>
        protected override BreakpointInfo BuildInfo(DebuggerBreakpointInfo bp)
        {
            return new BreakpointInfo(bp.Identifier)
            {
                Location = bp.Location,
                ActualLocation = bp.ActualLocation,
                AdditionalData = bp.AdditionalData,
                Enabled = bp.Enabled,
            };
        }
    }
}
