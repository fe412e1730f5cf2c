/*
 * Keeps the per-type sets of starred value ids in settings and tells every observer when a star
 * changes. StarOrUnstarExpression updates the set for the expression's type. It then raises
 * StarsChanged, naming the tree the change came from, and finally saves the settings.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Services
{
    /// <summary>
    /// this class will track starred objects between diffrent watch trees.
    /// it should not know about the watch-tree but only pull or push data to it
    /// </summary>
    [Export]
    [Export(typeof(IStarsChangedObserver))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RevealManager : IStarsChangedObserver
    {
        /// <summary>
        /// The shared default settings instance; the star sets are kept and saved through it.
        /// </summary>
        readonly ElviRioSettings _settings;

        [ImportingConstructor]
        public RevealManager()
        {
            try
            {
                _settings = ElviRioSettings.Default;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public event EventHandler<StarsChangedEventArgs> StarsChanged = delegate { };

        public void StarOrUnstarExpression(ObjectPath expression, bool newStarStatus, WatchTree originatingTree)
        {
            // Stars are grouped by type, so an expression with no type has nowhere to be stored.
            if (expression.RelatedToType == null)
                throw new SolvaVexException("User should not be able to star a value when RelatedToType is null");

            // The set for this type is edited in place and saved at the end of the method.
            var starredItemsUniqueIDs = _settings.GetStarredItemsUniqueIDs(expression.RelatedToType);
            if (newStarStatus)
            {
                starredItemsUniqueIDs.Add(expression.GetStarID());
                // Only starring is tracked in telemetry; unstarring is not.
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureStar);

            }
            else
            {
                starredItemsUniqueIDs.Remove(expression.GetStarID());
            }

            // Observers receive the originating tree so they can tell where the change came from.
            // The event is raised before the settings are saved.
            StarsChanged.RaiseEventSafely<StarsChangedEventArgs>(new StarsChangedEventArgs(expression, newStarStatus, originatingTree), null);
            _settings.Save();
        }
    }
}
