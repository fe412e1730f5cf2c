using DebuggerShared;
using DebuggerShared.Roslyn;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DebuggerShared.Services
{
    public abstract class BreakpointsManagerBase<TBreakpointInfo> : IRespondToBreakpointChanges
        where TBreakpointInfo : BreakpointInfoBase
    {
        protected IRoslynServices _roslynServices;
        /// <summary>
        /// We currently keep our own copies of the breakpoints because the <see cref="BreakpointsService"/>
        /// does not currently provide us with a method to query it for a breakpoint based on location.
        /// </summary>
        protected Dictionary<BreakpointIdentifier, TBreakpointInfo> _breakpoints;
        private DebuggerEvents _debuggerEvents;

        /// <summary>
        /// Called whenever <see cref="BreakpointsService"/> notifies us about a new breakpoint.
        /// </summary>
        protected abstract TBreakpointInfo BuildInfo(DebuggerBreakpointInfo bp);

        /// <summary>
        /// Our interface for communicating with the <see cref="BreakpointsService"/>.
        /// </summary>
        protected BreakpointsService Service { get; private set; }

        /// <summary>
        /// A collection of tools for examining the state of the debugged object during a break
        /// </summary>
        protected BreakpointOnPropertyHelper Helper { get; private set; }

        public event EventHandler<BreakpointAddedEventArgs<TBreakpointInfo>> Added;
        public event EventHandler<BreakpointUpdatedEventArgs<TBreakpointInfo>> Updated;
        public event EventHandler<BreakpointDeletedEventArgs<TBreakpointInfo>> Deleted;
        public event EventHandler<BreakpointLocationChangedEventArgs> LocationChanged;

        protected BreakpointsManagerBase(string tag, BreakpointsService service, BreakpointOnPropertyHelper helper, IRoslynServices roslynServices)
        {
            Tag = tag;
            Service = service;
            Helper = helper;
            _roslynServices = roslynServices;
            _breakpoints = new Dictionary<BreakpointIdentifier, TBreakpointInfo>();
            foreach (var bp in service.GetBreakpointsForSubscriber(this))
            {
                _breakpoints[bp.Identifier] = BuildInfo(bp);
            }
            service.Subscribe(this);
            _debuggerEvents = VisualStudioServices.Dte.Events.DebuggerEvents;
            _debuggerEvents.OnEnterBreakMode += DeleteRedundantSetterBreakpoint;
        }

        public TBreakpointInfo FindBreakpoint(FileLocation fileLocation)
        {
            return Items.FirstOrDefault(bp => bp.ActualLocation != null && bp.ActualLocation.Equals(fileLocation));
        }

        /// <summary>
        /// Let's see if there already is a breakpoint set on find file and line where a setter of
        /// the provided data value can be breaked. IF so, it's a probably indication that the user
        /// is seeking to set another.
        /// </summary>
        public bool BreakpointExistsOnProperty<T>(IDataValue dataValue) where T : SetterBreakpointAdditionalData, new()
        {
            var debugValue = dataValue as DebugValue;
            if (debugValue == null)
            {
                return false;
            }
            if (!Helper.IsValidForASetterBreakpoint(debugValue))
            {
                return false;
            }

            var setterLocation = new FunctionBreakpointLocation(Helper.GetPropertySetterMethodName(debugValue), 1, 1);

            var breakpointInfo = GetBreakpointOnLocation(setterLocation)?.AdditionalData;

            var addParameters = breakpointInfo as T;
            // Does this breakpoint refer to the same property?

            if (addParameters == null || addParameters.GetType() != typeof(T))
            {
                return false;
            }

            if (addParameters.BreakpointTargetType == BreakpointTargetType.SpecificInstance)
            {
                var newInfo = Helper.GetAdditionalInfoFromDebugValue<T>(debugValue, false);
                // For an existing breakpoint targeting an object, we need to know whether it can have an object id and if it does - 
                // whether the objectids match otherwise it might be for another object all-together.
                return (addParameters.CanHaveObjectId && string.Equals(addParameters.ObjectId, newInfo.ObjectId));
            }

            // Assume that by now we're just comparing a Type breakpoint vs. an additional data that might target a DataValue
            return true;
        }

        protected virtual bool BreakpointPredicate(TBreakpointInfo breakpoint, BreakpointLocation location)
        {
            return breakpoint.Location.Equals(location);
        }

        /// <summary>
        /// Returns an existing IDE breakpoint that matches the provided <paramref name="location"/>.
        /// </summary>
        /// <param name="location">The location to seek an existing breakpoint in</param>
        public TBreakpointInfo GetBreakpointOnLocation(BreakpointLocation location)
        {
            return _breakpoints.Values.FirstOrDefault(bp => BreakpointPredicate(bp, location));
        }

        protected void RaiseAdded(TBreakpointInfo breakpointInfo)
        {
            Added?.Invoke(this, new BreakpointAddedEventArgs<TBreakpointInfo>(breakpointInfo));
        }

        protected void RaiseUpdated(TBreakpointInfo newBreakpointInfo, TBreakpointInfo oldBreakpointInfo)
        {
            Updated?.Invoke(this, new BreakpointUpdatedEventArgs<TBreakpointInfo>(newBreakpointInfo, oldBreakpointInfo));
        }

        protected void RaiseDeleted(TBreakpointInfo breakpointInfo)
        {
            Deleted?.Invoke(this, new BreakpointDeletedEventArgs<TBreakpointInfo>(breakpointInfo));
        }

        protected void RaiseLocationChanged(BreakpointIdentifier identifier, BreakpointLocation location, FileLocation actuaLocation)
        {
            LocationChanged?.Invoke(this, new BreakpointLocationChangedEventArgs(identifier, location, actuaLocation));
        }

        protected string ComposeCondition(BreakpointInfoAdditionalDataBase additionalData, string condition = null)
        {
            var Conditions = new List<string>();
            condition = additionalData.IsConditionEnabled ? condition : string.Empty;
            if (!string.IsNullOrWhiteSpace(condition))
            {
                Conditions.Add($"({condition})");
            }

            if (additionalData.BreakpointKind.HasFlag(BreakpointInfoKind.Setter))
            {
                var addInfo = (SetterBreakpointAdditionalData)additionalData;

                if (addInfo.BreakpointTargetType == BreakpointTargetType.SpecificInstance)
                {
                    if (!addInfo.CanHaveObjectId)
                    {
                        // This is wrong and should NOT happen!!
                        throw new InvalidOperationException($"This object cannot be assigned with an Object ID!");
                    }

                    if (string.IsNullOrWhiteSpace(addInfo.ObjectId))
                    {
                        // This is wrong and should NOT happen!!
                        throw new InvalidOperationException($"No object Id was found for this object!");
                    }

                    // we have to break in the context of the property's owner
                    Conditions.Add(Helper.CreateConditionOnObjectId(addInfo.ObjectId));
                }
            }

            return string.Join("&&", Conditions);
        }

        public string Tag { get; private set; }

        public virtual IEnumerable<TBreakpointInfo> Items => _breakpoints.Values.ToArray();

        /// <summary>
        /// Called when a new IDE breakpoint is added
        /// </summary>
        public virtual void OnBreakpointAdded(DebuggerBreakpointInfo bp) { }

        /// <summary>
        /// Called when an IDE breakpoint is deleted
        /// </summary>
        public virtual void OnBreakpointDeleted(DebuggerBreakpointInfo bp) { }

        public void DeleteBreakpoint(TBreakpointInfo breakpoint)
        {
            if (breakpoint == null)
            {
                return;
            }

            Service.DeleteBreakpoint(breakpoint.Identifier);
        }

        private void DeleteRedundantSetterBreakpoint(dbgEventReason reason, ref dbgExecutionAction executionaction)
        {
            // Temporal safety measure to make sure the "normal" set+property breakpoints don't fly.
            foreach (var redundantBreakpoint in _breakpoints.Values
                .Where(bp => bp.AdditionalData.BreakpointKind.HasFlag(BreakpointInfoKind.Setter))
                .Where(bp => !SetterBreakpointPropertyStillExists(bp)).ToList())
            {
                DeleteBreakpoint(redundantBreakpoint);
            }
        }

        /// <summary>
        /// Breakpoint data can be stale in case the project file has changed (and the property with it) and the user
        /// hasn't rebuilt the code.
        /// </summary>
        private bool SetterBreakpointPropertyStillExists(TBreakpointInfo bp)
        {
            if (bp.ActualLocation == null)
            {
                return true;
            }

            var syntaxTree = _roslynServices.ParseCodeFromFile(bp.ActualLocation.FilePath);
            var position = syntaxTree.GetPosition(bp.ActualLocation.Location);

            var node = syntaxTree.GetRoot().FindNode(new TextSpan(position, 0))
                .AncestorsAndSelf()
                .OfType<PropertyDeclarationSyntax>()
                .FirstOrDefault();

            if (node != null)
            {
                return node.Identifier.Value.Equals(((SetterBreakpointAdditionalData)bp.AdditionalData).PropertyName);
            }
            return false;
        }

        public void EnableBreakpoint(BreakpointIdentifier identifier, bool enabled)
        {
            if (identifier == null)
            {
                return;
            }

            Service.EnableBreakpoint(identifier, enabled);
        }

        public void OnBreakpointUpdated(DebuggerBreakpointInfo bp)
        {
            if (_breakpoints.TryGetValue(bp.Identifier, out var old))
            {
                var tpi = BuildInfo(bp);
                _breakpoints[bp.Identifier] = tpi;
                RaiseUpdated(tpi, old);
            }
        }

        protected void UpdateBreakpointLocation(TBreakpointInfo tpi, BreakpointLocation newLocation, FileLocation newActuaLocation)
        {
            if (tpi.Location.Equals(newLocation) && tpi.ActualLocation == newActuaLocation)
            {
                // Nothing changed, so no need to raise any kind of event
                return;
            }

            tpi.Location = newLocation;
            tpi.ActualLocation = newActuaLocation;
            RaiseLocationChanged(tpi.Identifier, newLocation, newActuaLocation);
        }

        public void OnBreakpointLocationChanged(DebuggerBreakpointInfo bp)
        {
            if (_breakpoints.TryGetValue(bp.Identifier, out var tpi))
            {
                UpdateBreakpointLocation(tpi, bp.Location, bp.ActualLocation);
            }
        }
    }

    [DataContract]
    public class BreakpointAddedEventArgs<TBreakpointInfo> : System.EventArgs where TBreakpointInfo : BreakpointInfoBase
    {
        [DataMember]
        public TBreakpointInfo BreakpointInfo { get; private set; }

        public BreakpointAddedEventArgs([NotNull] TBreakpointInfo breakpointInfo)
        {
            if (breakpointInfo == null) throw new ArgumentNullException(nameof(breakpointInfo));
            BreakpointInfo = breakpointInfo;
        }

        public override string ToString()
        {
            return $"BreakpointInfo: {BreakpointInfo}";
        }
    }

    [DataContract]
    public class BreakpointUpdatedEventArgs<TBreakpointInfo> : System.EventArgs where TBreakpointInfo : BreakpointInfoBase
    {
        [DataMember]
        public TBreakpointInfo NewBreakpointInfo { get; set; }
        [DataMember]
        public TBreakpointInfo OldBreakpointInfo { get; set; }

        public BreakpointUpdatedEventArgs([NotNull] TBreakpointInfo newBreakpointInfo, [NotNull] TBreakpointInfo oldBreakpointInfo)
        {
            if (newBreakpointInfo == null) throw new ArgumentNullException(nameof(newBreakpointInfo));
            if (oldBreakpointInfo == null) throw new ArgumentNullException(nameof(oldBreakpointInfo));

            NewBreakpointInfo = newBreakpointInfo;
            OldBreakpointInfo = oldBreakpointInfo;
        }

        public override string ToString()
        {
            return $"NewBreakpointInfo: {NewBreakpointInfo}, OldBreakpointInfo: {OldBreakpointInfo}";
        }
    }

    [DataContract]
    public class BreakpointDeletedEventArgs<TBreakpointInfo> : System.EventArgs where TBreakpointInfo : BreakpointInfoBase
    {
        [DataMember]
        public TBreakpointInfo BreakpointInfo { get; private set; }

        public BreakpointDeletedEventArgs([NotNull] TBreakpointInfo breakpointInfo)
        {
            if (breakpointInfo == null) throw new ArgumentNullException(nameof(breakpointInfo));
            BreakpointInfo = breakpointInfo;
        }

        public override string ToString()
        {
            return $"BreakpointInfo: {BreakpointInfo}";
        }
    }

    [DataContract]
    public class BreakpointLocationChangedEventArgs : System.EventArgs
    {
        [DataMember]
        public BreakpointIdentifier Identifier { get; private set; }
        [DataMember]
        public BreakpointLocation Location { get; private set; }
        [DataMember]
        public FileLocation ActualLocation { get; private set; }

        public BreakpointLocationChangedEventArgs([NotNull] BreakpointIdentifier identifier, [NotNull] BreakpointLocation location, FileLocation actualLocation)
        {
            if (identifier == null) throw new ArgumentNullException(nameof(identifier));
            if (location == null) throw new ArgumentNullException(nameof(location));

            Identifier = identifier;
            Location = location;
            ActualLocation = actualLocation;
        }

        public override string ToString()
        {
            return $"Identifier: {Identifier}, Location: {Location}, ActuaLocation: {ActualLocation}";
        }
    }
}
