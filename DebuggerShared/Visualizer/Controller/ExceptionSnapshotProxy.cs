/*
 * Presents an exception snapshot, carried as the value of a PropertyDescriptor, as a read-only
 * debugger property so it can be shown through the same IVsDebugPropertyAbstraction interface as
 * live values. The constructor reads the snapshot once, keeping its value and type strings, and
 * builds a member collection from the snapshot's own property descriptors. Each child is wrapped
 * in a new proxy only when it is requested by index, so the tree is built one level at a time.
 * Object IDs, visualizers, glyphs and memory addresses are not offered: those members return
 * false, null or empty, or throw.
 */
using System.Linq;
using System.Windows.Controls;
using DebuggerShared.Helpers;
using DebuggerShared.Services.DebugVisualizers;
using ReflectionMagic;

namespace DebuggerShared.Visualizer.Controller
{
    public class ExceptionSnapshotProxy : IVsDebugPropertyAbstraction, ISupportsObjectId, ISupportsVisualizers
    {
        private readonly dynamic _snapshot;
        private readonly string _displayName;
        private readonly string _value;
        private readonly string _type;
        private readonly ExceptionMembersCollection _members;

        public ExceptionSnapshotProxy(System.ComponentModel.PropertyDescriptor prop, string name = null)
        {
            _displayName = name ?? prop.DisplayName;
            // AsDynamic lets the code read the descriptor's non-public value member; this member
            // and the snapshot's value, type and property members are all resolved at run time, so
            // a snapshot lacking one of them fails here at run time, not at compile time.
            _snapshot = prop.AsDynamic().value;
            _value = _snapshot.value;
            _type = _snapshot.type;
            // Must come after _snapshot is assigned, because the collection's constructor reads
            // parent._snapshot.
            _members = new ExceptionMembersCollection(this);
        }

        private class ExceptionMembersCollection : IExpressionsCollection
        {
            private readonly System.ComponentModel.PropertyDescriptorCollection _properties;

            public ExceptionMembersCollection(ExceptionSnapshotProxy parent)
            {
                // When the snapshot has no propertyDictionary, an empty collection is used
                // instead, so Count is 0 and the parent's HasDataMembers is false.
                _properties = parent._snapshot.propertyDictionary != null
                    ? (System.ComponentModel.PropertyDescriptorCollection)parent._snapshot.PropertyDescriptorCollection
                    : new System.ComponentModel.PropertyDescriptorCollection(null);
            }

            public IVsDebugPropertyAbstraction GetExpressionByIndex(int index)
            {
                if (index >= _properties.Count) throw new System.ArgumentOutOfRangeException("index");

                // Each call builds a fresh proxy, named by the child descriptor's own DisplayName
                // because no name is passed.
                return new ExceptionSnapshotProxy(_properties[index]);
            }

            public int Count
            {
                get { return _properties.Count; }
            }

            public string[] GetMemberNames()
            {
                return _properties.Cast<System.ComponentModel.PropertyDescriptor>().Select(p => p.DisplayName).ToArray();
            }

            public bool IsGeneratedViaTypeProxy()
            {
                return false;
            }
        }

        public bool HasLazyLoadMembers { get { return false; } set { throw new System.NotSupportedException(); } }
        public string MakeObjectId() { throw new System.NotSupportedException(); }

        public void DeleteObjectId()
        {
            throw new System.NotSupportedException();
        }

        public bool HasObjectId()
        {
            return false;
        }

        public bool CanHaveObjectId()
        {
            return false;
        }

        public string GetObjectIdAsText()
        {
            return null;
        }

        public System.Collections.Generic.IEnumerable<DebuggerVisualization> GetVisualizerInfos()
        {
            return Enumerable.Empty<DebuggerVisualization>();
        }

        public string DisplayName { get { return _displayName; } }

        public string Value
        {
            get { return _value; }
            // Assignments are ignored, so Value always returns the text captured in the
            // constructor.
            set { }
        }

        public string Type
        {
            get { return _type; }
        }

        public bool HasError
        {
            get { return false; }
        }

        public bool HasTimedOut
        {
            get { return false; }
        }

        public bool RequiresAllThreadsToRun
        {
            get { return false; }
        }

        public bool HasDataMembers
        {
            get { return _members.Count > 0; }
        }

        public bool RepresentsStaticType
        {
            get { return false; }
        }

        public bool RepresentsThrowingException
        {
            get { return false; }
        }

        public string InternalName
        {
            get { return DisplayName; }
        }

        public IExpressionsCollection GetDataMembersCollection(bool getEvenIfNotExpandable = false)
        {
            // The same collection is returned whatever the flag says; whether it has members is
            // decided only by the snapshot.
            return _members;
        }

        public Image GetGlyph()
        {
            return null;
        }

        public string GetMemoryAddress()
        {
            return null;
        }

        public string GetRawString()
        {
            throw new System.NotImplementedException();
        }
    }
}
