/*
 * Internal contract for coordinating fluent expression parts. It refreshes from new break parse
 * data and precognition analysis, selects and highlights parts, sets source and destination
 * indexes, and mutes or refreshes annotations.
 */
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
  internal interface IFluentExpressionOrchestrator
  {
    bool UpdatingSelectedPart { get; }

    void Update(DebuggerBreakParseData parseData,
      ValuePrecognitionAnalysis valuePrecognitionAnalysis);

    void UpdateSelectedPart(FluentPart partToSelect);
    void UpdateSelectedPartIfNecessary(FluentPart associatedViewModelPart);
    void HighlightPart(FluentPart partToHighlight);
    void UpdateDestinationIndex(FluentPart fluentPart, int producedIndex);

    void UpdateDestinationIndexForSelectedPart(int producedIndex);

    void UpdateSelectedIndexesForSelectedPart(int? sourceIndex,
      NodeIdentifier selectedNodeIdentifier, int? destinationIndex);

    void UpdateSelectedIndexes(FluentPart fluentPart, int? sourceIndex,
      NodeIdentifier selectedNodeIdentifier,
      int? destinationIndex);

    /// <summary>
    /// Takes the same arguments as UpdateSelectedIndexes plus forceUpdate, and its signature allows
    /// null source and destination indexes.
    /// </summary>
    void UpdateSelectedIndexesInternal(FluentPart fluentPart,
      int? sourceIndex,
      NodeIdentifier selectedNodeIdentifier,
      int? destinationIndex,
      bool forceUpdate);

    void Mute();
    void UpdateAnnotations();
  }
}
