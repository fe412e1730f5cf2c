using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Package;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using EnvDTE;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;


namespace DebuggerShared.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BreakpointsService : IStartable
    {
        [ImportingConstructor]
        public BreakpointsService(BreakpointLocator breakpointLocator, BufferChangedListener bufferChangedListener, SolvaVex.Infrastructure.Common.IRoslynServices roslyn)
        {
	        try
	        {
		        _breakpointLocator = breakpointLocator;

		        _subscribers = new Dictionary<string, IRespondToBreakpointChanges>();
		        _solvaVexBreakpoints = new Dictionary<BreakpointIdentifier, DebuggerBreakpointInfo>();
		        _debuggerBreakpointsCount = 0;

		        _debugger = VisualStudioServices.DteDebugger;
		        _roslyn = roslyn;

		        bufferChangedListener.BufferChanged += (s, args) =>
		        {
			        OnTextBufferChanged(args.FilePath);
		        };

		        VisualStudioEvents.DebuggerEnterRunMode += OnEnterRunMode;
	        }
	        catch (Exception e)
	        {
		        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
	        }
        }

	    private void OnEnterRunMode(object sender, DebugModeChangedEventArgs e)
	    {
		    _breakpointLastHit = null;
	    }

	    public void Start()
        {
            OnBreakpointsChanged();

            VisualStudioEvents.BreakpointsChanged += OnBreakpointsChanged;
            VisualStudioEvents.AfterBackgroundSolutionLoadComplete += OnBreakpointsChanged;
            VisualStudioEvents.DebuggerEnterDesignMode += OnEnterDesignMode;
            VisualStudioEvents.BeginShutdown += OnVisualStudioBeginShutdown;
        }

        public bool CanWaitForIdle => false;

        /// <summary>
        /// Subscribes the subscriber in the breakpoint service. The service will call its handler methods (OnBreakpointAdded, OnBreakpointDeleted and OnBreakpointUpdated) 
        /// when one of theses operations is performed by the user or SolvaVex itself. 
        /// </summary>
        /// <exception cref="ArgumentException">If the tag for the subscriber is not set.</exception>
        /// <exception cref="InvalidOperationException">If the same subscriber was already subscribed.</exception>
        public void Subscribe([NotNull] IRespondToBreakpointChanges subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));

            if (string.IsNullOrWhiteSpace(subscriber.Tag))
                throw new ArgumentException($"No tag was specified for this subscriber! (Subscriber type = {subscriber.GetType()})", nameof(subscriber));

            if (_subscribers.TryGetValue(subscriber.Tag, out var oldSubscriber))
                throw new InvalidOperationException($"A subscriber with the same tag is already registered (Tag = {subscriber.Tag}, Subscriber Type = {oldSubscriber.GetType()})");

            _subscribers[subscriber.Tag] = subscriber;
        }

        /// <summary>
        /// Removes a subscriber to the breakpoints service.
        /// </summary>
        /// <param name="subscriber"></param>
        public void Unsubscribe(IRespondToBreakpointChanges subscriber)
        {
	        if (subscriber == null)
		        return;

	        if (string.IsNullOrWhiteSpace(subscriber.Tag))
		        return;

	        _subscribers.Remove(subscriber.Tag);
        }

        /// <summary>
        /// Returns all the breakpoints that are associated with the specified subscriber.
        /// </summary>
        /// <param name="subscriber"></param>
        /// <returns></returns>
        public IEnumerable<DebuggerBreakpointInfo> GetBreakpointsForSubscriber(IRespondToBreakpointChanges subscriber)
        {
            return _solvaVexBreakpoints
                   .Where(entry => entry.Key.Marker.StartsWith(subscriber.Tag))
                   .Select(entry => entry.Value)
                   .ToArray();
        }

        #region MANAGE BREAKPOINTS
        public DebuggerBreakpointInfo GetBreakpointLastHit()
        {
	        Breakpoint breakpoint;
	        if (_debugger.BreakpointLastHit != null && _debugger.BreakpointLastHit.Parent != null)
	        {
		        breakpoint = _debugger.BreakpointLastHit.Parent;
	        }
	        else
	        {
		        return _breakpointLastHit;
	        }

	        if (BreakpointTagHelper.TryParse(breakpoint.Tag, out var identifier, out var _))
	        {
		        return _solvaVexBreakpoints.TryGetValue(identifier, out var info) ? info : null;
	        }
	        return null;
        }

        /// <summary>
        /// Adds a new breakpoint at the specified file info. If one already exists, it will be updated.
        /// </summary>
        /// <param name="bp"></param>
        /// <returns>True if a breakpoing was added or updated. False otherwise.</returns>
        /// <exception cref="System.ArgumentNullException">If the input file info is null.</exception>
        /// <exception cref="System.InvalidOperationException">If adding the breakpoint to the debugger has failed.</exception>
        public DebuggerBreakpointInfo AddOrUpdateBreakpoint([NotNull] DebuggerBreakpointInfo bp)
        {
            if (bp == null)
                throw new ArgumentNullException(nameof(bp));
	        
            DeleteBreakpoint(bp);
	        var newBp = AddBreakpointToDebugger(bp);

            var breakpointInfo = BreakpointInfoHelper.FromBreakpoint3(newBp);
            breakpointInfo.ActualLocation = _breakpointLocator.LocateBreakpoint(breakpointInfo.Location);
            _debuggerBreakpointsCount = _debugger.Breakpoints.Count;
            _solvaVexBreakpoints[breakpointInfo.Identifier] = breakpointInfo;

            BreakpointAdded(breakpointInfo);
            return breakpointInfo;
        }

        /// <summary>
        /// Deletes a breakpoint by its identifier. If no such breakpoint was previously added it silently succeeds.
        /// </summary>
        /// <param name="identifier"></param>
        /// <exception cref="System.ArgumentNullException">If the identifier is null.</exception>
        public void DeleteBreakpoint(BreakpointIdentifier identifier)
        {
            if (identifier == null)
                throw new ArgumentNullException(nameof(identifier));

            foreach (var bp in _debugger.Breakpoints.Cast<Breakpoint3>().ToArray())
            {
                if (BreakpointTagHelper.TryParse(bp.Tag, out var id, out var _) && id.Equals(identifier))
                    bp.Delete();
            }
            _debuggerBreakpointsCount = _debugger.Breakpoints.Count;

            if (_solvaVexBreakpoints.TryGetValue(identifier, out var breakpointInfo))
            {
                _solvaVexBreakpoints.Remove(identifier);
                BreakpointDeleted(breakpointInfo);
            }
        }

        /// <summary>
        /// Deletes a breakpoint by its file info. If no such breakpoint was previously added it silently succeeds.
        /// </summary>
        /// <param name="bp"></param>
        /// <exception cref="System.ArgumentNullException">If the input file info is null.</exception>
        public void DeleteBreakpoint(DebuggerBreakpointInfo bp)
        {
            var location = bp.Location;

            if (location == null)
                throw new ArgumentNullException(nameof(bp));

            foreach (var breakpoint3 in _debugger.Breakpoints.Cast<Breakpoint3>().ToArray())
            {
                var breakpointLocation = BreakpointLocationHelper.FromBreakpoint3(breakpoint3);
                BreakpointLocation lastHit = null;
                if (_debugger.BreakpointLastHit != null)
                {
                    lastHit = BreakpointLocationHelper.FromBreakpoint(_debugger.BreakpointLastHit.Parent);
                }

                if (breakpointLocation != null && breakpointLocation.Equals(location))
                {
                    if (lastHit!=null && lastHit.Equals(location))
                    {
	                    _breakpointLastHit = bp;
                    }
                    breakpoint3.Delete();
                }
            }

            _debuggerBreakpointsCount = _debugger.Breakpoints.Count;

            // if there are multiple breakpoints with the same file info, notify each subscriber only once
            foreach (var breakpointToRemove in _solvaVexBreakpoints
                                               .Where(entry => entry.Value.Location.Equals(location))
                                               .Select(entry => entry.Value).ToArray()
                                               .Where(breakpointToRemove => _solvaVexBreakpoints.Remove(breakpointToRemove.Identifier)))
            {
                BreakpointDeleted(breakpointToRemove);
            }
        }

        /// <summary>
        /// Enables or disabled a breakpoint by its identifier.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="enabled"></param>
        /// <exception cref="System.ArgumentNullException">If the identifier is null.</exception>
        public void EnableBreakpoint(BreakpointIdentifier identifier, bool enabled)
        {
            if (identifier == null)
                throw new ArgumentNullException(nameof(identifier));

            foreach (var bp in _debugger.Breakpoints.Cast<Breakpoint3>())
            {
                if (BreakpointTagHelper.TryParse(bp.Tag, out var id, out var _))
                {
                    if (id == identifier)
                        bp.Enabled = enabled;
                }
            }
            _debuggerBreakpointsCount = _debugger.Breakpoints.Count;

            if (_solvaVexBreakpoints.TryGetValue(identifier, out var breakpointInfo))
            {
                breakpointInfo.Enabled = enabled;
                BreakpointUpdated(breakpointInfo);
            }
        }
        #endregion

        #region NOTIFY SUBSCRIBERS
        private void BreakpointAdded(DebuggerBreakpointInfo bp)
        {
            var subscriber = FindSubscriber(bp.Identifier);

            subscriber?.OnBreakpointAdded(bp);
        }

        private void BreakpointDeleted(DebuggerBreakpointInfo bp)
        {
            var subscriber = FindSubscriber(bp.Identifier);

            subscriber?.OnBreakpointDeleted(bp);
        }

        private void BreakpointUpdated(DebuggerBreakpointInfo bp)
        {
            var subscriber = FindSubscriber(bp.Identifier);

            subscriber?.OnBreakpointUpdated(bp);
        }

        private void BreakpointLocationChanged(DebuggerBreakpointInfo breakpointInfo)
        {
            var subscriber = FindSubscriber(breakpointInfo.Identifier);

            subscriber?.OnBreakpointLocationChanged(breakpointInfo);
        }

        private IRespondToBreakpointChanges FindSubscriber(BreakpointIdentifier identifier)
        {
           return _subscribers
                  .Where(entry => identifier.Marker.StartsWith(entry.Key))
                  .Select(entry => entry.Value)
                  .SingleOrDefault();
        }
        #endregion

        #region VISUAL STUDIO EVENTS HANDLERS
        /// <summary>
        /// Called when something changes with breakpoints in VS, either added, deleted or updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBreakpointsChanged(object sender = null, System.EventArgs e = null)
        {
            if (LibraryGetter.GetCSharpLibrary() == null || _debugger.Breakpoints == null)
            {
                ClearSolvaVexBreakpoints();
                return;
            }

            if (_debuggerBreakpointsCount == _debugger.Breakpoints.Count)
                return;

            SynchronizeWithDebuggerBreakpoints();

            _debuggerBreakpointsCount = _debugger.Breakpoints.Count;
        }

        /// <summary>
        /// Called when a text change has occured in a buffer.
        /// </summary>
        /// <param name="filePath"></param>
        /// <remarks>
        /// If at least one breakpoints is in the buffer, the changed breakpoints OnBreakpointLocationChanged will be called by the subscriber.
        /// </remarks>
        private void OnTextBufferChanged(string filePath)
        {
            if (_debugger.Breakpoints == null)
                return;

            if (GetBreakpointsInFile(filePath).Count == 0)
                return;

            foreach (var bp in _debugger.Breakpoints.Cast<Breakpoint3>().ToArray())
            {
	            if (BreakpointTagHelper.TryParse(bp.Tag, out var id, out var _)
	                && _solvaVexBreakpoints.TryGetValue(id, out var lastBp)
	                && lastBp.ActualLocation != null
	                && lastBp.ActualLocation.FilePath.IsSameFileName(filePath)
	                && BreakpointLocationHelper.FromBreakpoint3(bp) is BreakpointLocation newLocation)
	            {
		            var syntaxTree = _roslyn.ParseCodeFromFile(filePath);
		            FileLocation actualLocation = GetUpdatedActualLocation(newLocation, syntaxTree);

		            if (!newLocation.Equals(lastBp.Location)
		                || !Equals(lastBp.ActualLocation, actualLocation))
		            {
			            lastBp.Location = newLocation;
			            if (actualLocation != null) lastBp.ActualLocation = actualLocation;
			            BreakpointLocationChanged(lastBp);
		            }
	            }
            }
        }

        private FileLocation GetUpdatedActualLocation(BreakpointLocation currentLocation, SyntaxTree syntaxTree)
        {
	        FileLocation actualLocation;
	        if (currentLocation is FunctionBreakpointLocation functionLocation)
	        {
		        BreakpointLocator.ParseMemberName(functionLocation.FunctionName, out string functionName);
		        actualLocation = FileLocationFinder.GetMethodOrSetterLocation(syntaxTree, functionName);
	        }
	        else
	        {
		        actualLocation = _breakpointLocator.LocateBreakpoint(currentLocation);
	        }
	        return actualLocation;
        }


        /// <summary>
        /// Clean up at shutdown
        /// </summary>
        private void OnVisualStudioBeginShutdown(object sender, System.EventArgs e)
        {
            VisualStudioEvents.BreakpointsChanged -= OnBreakpointsChanged;
            VisualStudioEvents.BeginShutdown -= OnVisualStudioBeginShutdown;
        }

        private void OnEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            var ozcBreakpointsToDelete = new HashSet<BreakpointIdentifier>();
            foreach (var bp in _debugger.Breakpoints.Cast<Breakpoint3>().ToArray())
            {
                if (BreakpointTagHelper.TryParse(bp.Tag, out var tag, out var additionalData) && additionalData.RemoveOnEnterDesignMode)
                {
                    ozcBreakpointsToDelete.Add(tag);
                    bp.Delete();
                }
            }
            _debuggerBreakpointsCount = _debugger.Breakpoints.Count;

            foreach (var bpIdentifier in ozcBreakpointsToDelete)
            {
                if (_solvaVexBreakpoints.TryGetValue(bpIdentifier, out var breakpointInfo))
                {
                    _solvaVexBreakpoints.Remove(bpIdentifier);
                    BreakpointDeleted(breakpointInfo);
                }
            }
        }
        #endregion

        #region PRIVATE HELPERS
        /// <summary>
        /// Update SolvaVex breakpoints based on the changes in the debugger breakpoints
        /// </summary>
        private void SynchronizeWithDebuggerBreakpoints()
        {
            var solvaVexBreakpointsFromVisualStudio = GetSolvaVexBreakpointsFromDebugger();

            var breakpointsDiff = _solvaVexBreakpoints.Values.Diff(solvaVexBreakpointsFromVisualStudio, DebuggerBreakpointInfo.IdentifierComparer);

            // if there are multiple breakpoints with the same file info, notify each subscriber only once
            var removedSolvaVexBreakpoints = breakpointsDiff.Removed.Where(bpi =>
                   _solvaVexBreakpoints.Remove(bpi.Identifier));
            foreach (var breakpointToRemove in removedSolvaVexBreakpoints)
            {
                BreakpointDeleted(breakpointToRemove);
            }

            var newSolvaVexBreakpoints = breakpointsDiff.Added.Where(bpi =>
                  !_solvaVexBreakpoints.ContainsKey(bpi.Identifier)
            );
            foreach (var breakpointToRemove in newSolvaVexBreakpoints)
            {
                breakpointToRemove.ActualLocation = _breakpointLocator.LocateBreakpoint(breakpointToRemove.Location);
                _solvaVexBreakpoints.Add(breakpointToRemove.Identifier, breakpointToRemove);
                BreakpointAdded(breakpointToRemove);
            }
        }

        /// <summary>
        /// Gets all the SolvaVex breakpoints directly from the debugger breakpoints.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<DebuggerBreakpointInfo> GetSolvaVexBreakpointsFromDebugger()
        {
            foreach (var bp in _debugger.Breakpoints.Cast<Breakpoint3>())
            {
	            if (BreakpointTagHelper.TryParse(bp.Tag, out var identifier, out var additionalData))
	            {
		            if (_subscribers.Keys.None(key => identifier.Marker.StartsWith(key))) continue;
		            var info = BreakpointInfoHelper.FromBreakpoint3Internal(bp, identifier, additionalData);
		            yield return info;
	            }
            }
        }

        /// <summary>
        /// Removes all SolvaVex breakpoints and clears the debugger breakpoints count.
        /// </summary>
        private void ClearSolvaVexBreakpoints()
        {
            foreach (var breakpoint in _solvaVexBreakpoints)
            {
                BreakpointDeleted(breakpoint.Value);
            }

            _solvaVexBreakpoints.Clear();
            _debuggerBreakpointsCount = 0;
        }

        /// <summary>
        /// Adds a breakpoint to the debugger. We'll keep track of our breakpoints in the Tag property.
        /// </summary>
        /// <param name="bp"></param>
        private Breakpoint3 AddBreakpointToDebugger(DebuggerBreakpointInfo bp)
        {
	        Breakpoint3 newBp = new SwitchOnType<BreakpointLocation, Breakpoints>(bp.Location)
			        .Case<FunctionBreakpointLocation>(
				        location => _debugger.Breakpoints.Add(location.FunctionName, "", 1, 1, bp.Condition, dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue, "", ""))
			        .Case<FileBreakpointLocation>(
				        location => Add(bp, location))
			        .Default(
				        location =>
				        {
					        throw new InvalidOperationException($"Breakpoint of this type are currently not supported!");
				        })
		        .Cast<Breakpoint3>()
		        .Single();
	        if (newBp.BreakWhenHit != bp.BreakWhenHit)
	        {
		        newBp.BreakWhenHit = bp.BreakWhenHit;
	        }

	        if (bp.FilterBy != null)
	        {
		        newBp.FilterBy = bp.FilterBy;
	        }

	        newBp.Enabled = bp.Enabled;
	        newBp.Message = bp.Message;
            newBp.Tag = BreakpointTagHelper.ToString(bp.Identifier, bp.AdditionalData);

	        return newBp;
        }

        private Breakpoints Add(DebuggerBreakpointInfo bp, FileBreakpointLocation location)
        {
	        return _debugger.Breakpoints.Add("", location.File, location.FileLine, location.FileColumn, bp.Condition, dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue, "", "", 1, "", bp.HitCountTarget, (dbgHitCountType)bp.HitCountType);
        }

        /// <summary>
        /// Filters our breakpoints based on the specified file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private Dictionary<BreakpointIdentifier, DebuggerBreakpointInfo> GetBreakpointsInFile(string filePath)
        {
            return _solvaVexBreakpoints.Where(entry => entry.Value.ActualLocation != null && entry.Value.ActualLocation.FilePath.IsSameFileName(filePath))
                                     .ToDictionary(entry => entry.Key, entry => entry.Value);
        }
        #endregion
        #region FIELDS
        /// <summary>
        /// A mapping from a subscriber tag to the actual subscriber in the breakpoint service. We use the tag
        /// to route OnBreakpointAdded, OnBreakpointDeleted and OnBreakpointUpdated event
        /// from the breakpoint service to the relevant subscriber.
        /// </summary>
        private readonly IDictionary<string, IRespondToBreakpointChanges> _subscribers;

        /// <summary>
        /// A map that holds all SolvaVex breakpoints we created. An SolvaVex breakpoint is identified by its proprietary identifier stored in the debugger breakpoints entry.
        /// Upon registration events, we'll synchronize between the SolvaVex breakpoints and the debugger breakpoints to keep the scan as fast as possible.
        /// </summary>
        private readonly Dictionary<BreakpointIdentifier, DebuggerBreakpointInfo> _solvaVexBreakpoints;
        
        /// <summary>
        /// Used for quickly scanning used to detect if breakpoints were modified or deleted.
        /// </summary>
        private int _debuggerBreakpointsCount;
       
        private readonly Debugger4 _debugger;
        private readonly BreakpointLocator _breakpointLocator;
        private readonly SolvaVex.Infrastructure.Common.IRoslynServices _roslyn;

        private DebuggerBreakpointInfo _breakpointLastHit = null;
        #endregion
	}
}
