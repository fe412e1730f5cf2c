using ProfilingServerShared;

namespace DebuggerShared.Visualizer
{
    /// <summary>
    /// Stands for a pinned value once debugging ended: it keeps the value's name and expression, shows no value,
    /// and the expression is evaluated again at the next break.
    /// </summary>
    public class PlaceHolderValue : BlankDataValue
    {
        private readonly string _displayName;
        private readonly string _internalName;

        public PlaceHolderValue(IDataValue value) : this(value.DisplayName, value.InternalName)
        {
        }

        private PlaceHolderValue(string displayName, string internalName)
        {
            _displayName = displayName;
            _internalName = internalName;
        }

        public override string DisplayName => _displayName;

        public override string InternalName => _internalName;

        public override IDataValue ChangeDisplayName(string newName) => new PlaceHolderValue(newName, _internalName);
    }
}
