/*
 * Supplies the fixed list of built-in string visualizers and wraps each one in a
 * LooseStringTextVisualizer for a given name and string value. GetLooseTextVisualizers walks
 * GetTextVisualizersHardcodedData lazily, so the product-version check runs again each time the
 * sequence is enumerated.
 */
using System.Collections.Generic;
using DebuggerShared.Services;
using DebuggerShared.Services.DebugVisualizers;

using DebuggerShared.Helpers;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
	public class TextVisualizers
	{
		public class TextVisualizerInfo
		{
			public uint ID { get; set; }
			public string Name { get; set; }

			public TextVisualizerInfo(uint ID, string name)
			{
				this.ID = ID;
				this.Name = name;
			}
		}

		/// <summary>
		/// IDs count down from uint.MaxValue, so each built-in visualizer gets its own number at
		/// the top of the uint range.
		/// </summary>
		private const uint TextVisualizerID = uint.MaxValue;       // 0xFFFFFFFF
		private const uint XmlVisualizerID = uint.MaxValue - 1;    // 0xFFFFFFFE
		private const uint HtmlVisualizerID = uint.MaxValue - 2;   // 0xFFFFFFFD
		private const uint JsonSerializerID = uint.MaxValue - 3;   // 0xFFFFFFFC

		public static IEnumerable<TextVisualizerInfo> GetTextVisualizersHardcodedData()
		{
			yield return new TextVisualizerInfo(TextVisualizerID, "Text Visualizer");
			yield return new TextVisualizerInfo(XmlVisualizerID, "XML Visualizer");
			yield return new TextVisualizerInfo(HtmlVisualizerID, "HTML Visualizer");
            // JSON is offered only when a product version is known and is at least VS2013Update2.
            // A null version yields just the first three entries.
            var vsVersion = MachineDetails.GetProductVersion();
            if (vsVersion != null && vsVersion >= VisualStudioVersions.VS2013Update2)
            {
                yield return new TextVisualizerInfo(JsonSerializerID, "JSON Visualizer");
            }
        }

		/// <summary> Debugger visualizers that are based on string and not on type names</summary>
		public static IEnumerable<DebuggerVisualization> GetLooseTextVisualizers(string name, string stringValue)
		{
			// Deferred iteration: no wrappers are built until the caller enumerates the result.
			foreach (var textViewerInfo in GetTextVisualizersHardcodedData())
			{
				yield return new LooseStringTextVisualizer(name, stringValue, textViewerInfo);
			}
		}
	}
}
