using System.Collections.ObjectModel;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Values an editor's owner hands to the editor's completion (the node being filtered, the
    /// variable searched...), each under a key.
    /// </summary>
    public class EditorDependencies
    {
        public EditorDependencies()
        {
            Items = new EditorDependenciesCollection();
        }

        public EditorDependenciesCollection Items { get; set; }
    }

    public class EditorDependenciesCollection : Collection<EditorDependency>
    {
    }

    public class EditorDependency
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }
}
