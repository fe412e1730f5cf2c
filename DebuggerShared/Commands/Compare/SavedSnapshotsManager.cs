using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.WatchTree.UI;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    public class ValueSavedEventArgs : EventArgs
    {
        public ValueSavedEventArgs(ComparisonCandidate value)
        {
            Value = value;
        }

        public ComparisonCandidate Value { get; }
    }

    public class ValueDeletedEventArgs : EventArgs
    {
        public ValueDeletedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Snapshots of values kept for later comparisons: the value is serialised (as for the search, to the snapshot depth) into the settings
    /// folder and listed in the settings, from where ComparisonCandidateFinder offers it again.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SavedSnapshotsManager
    {
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public SavedSnapshotsManager(DebugController debugController)
        {
            _debugController = debugController;
        }

        public event EventHandler<ValueSavedEventArgs> ValueSaved;

        public event EventHandler<ValueDeletedEventArgs> ValueDeleted;

        /// <summary>
        /// Asks the user for a name and saves a snapshot of the value under it.
        /// </summary>
        public void ShowSaveValueWindow(DebugValue value, ComparisonOrchestrator orchestrator)
        {
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureShowSaveValueDialog);
            var window = new SaveSnapshotWindow(value.DisplayName);
            if (orchestrator.ComparisonWindowView != null)
            {
                window.Owner = orchestrator.ComparisonWindowView;
            }

            if (window.ShowDialog() == true)
            {
                SaveValue(value, window.SnapshotName);
            }
        }

        private void SaveValue(DebugValue value, string name)
        {
            var engine = new JsonSerializationEngine(_debugController.GetUpdatedParseData().SemanticPosition);
            if (!engine.Serialize(value.InternalName, ElviRioSettings.Default.SnapshotDepth, out var dumpPath))
            {
                return;
            }

            var filePath = Path.Combine(Consts.SettingsFolder, string.Format(Consts.SavedSnapshotFileFormat, Guid.NewGuid()));
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.Copy(dumpPath, filePath, true);

            RemoveValue(name);
            var type = value.GetConcreteType();
            ElviRioSettings.Default.SavedValues.Add(new SavedValueUniques
            {
                Name = name,
                Type = type?.ToDisplayString() ?? value.ConcreteTypeReference,
                FilePath = filePath
            });
            ElviRioSettings.Default.Save();
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureSaveSnapshot);

            var snapshot = value.MakeSnapshotCopy(name);
            ValueSaved?.Invoke(this, new ValueSavedEventArgs(new ComparisonCandidate(ComparisonCandidateType.SavedValue, name, type, new Lazy<IDataValue>(() => snapshot))));
        }

        /// <summary>
        /// Forgets the snapshot of this name and deletes its file.
        /// </summary>
        public void RemoveValue(string name)
        {
            var saved = ElviRioSettings.Default.SavedValues.FirstOrDefault(v => v.Name == name);
            if (saved == null)
            {
                return;
            }

            ElviRioSettings.Default.SavedValues.Remove(saved);
            ElviRioSettings.Default.Save();
            try
            {
                File.Delete(saved.FilePath);
            }
            catch (IOException)
            {
            }

            ValueDeleted?.Invoke(this, new ValueDeletedEventArgs(name));
        }
    }
}
