/*
 * Pairs one column of a side-by-side text diff with the DiffPlex model it came from. The left
 * column exposes the lines of the old text, and the right column exposes the lines of the new
 * text.
 */
using System.Collections.Generic;
using DiffPlex.DiffBuilder.Model;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public class DiffModelMappedToColumnName
    {
        public DiffModelMappedToColumnName(string columnName, SideBySideDiffModel model, bool isLeftColumn)
        {
            ColumnName = columnName;
            IsLeft = isLeftColumn;
            Model = model;
            Text = isLeftColumn ? model.OldText.Lines : model.NewText.Lines;
        }

        public string ColumnName { get; private set; }

        public bool IsLeft { get; private set; }

        public SideBySideDiffModel Model { get; private set; }

        public List<DiffPiece> Text { get; private set; }
    }
}
