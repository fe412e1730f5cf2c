/*
 * Settings data holding a name, a type and a file path, marked for XML serialization in settings
 * storage.
 */
using System;
using System.Configuration;
using System.IO.IsolatedStorage;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class SavedValueUniques
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string FilePath { get; set; }
    }
}
