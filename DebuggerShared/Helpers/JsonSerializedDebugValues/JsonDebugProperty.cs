/*
 * Represents one node of a value tree built from serialized data, so the debugger value views can
 * show it like a live debug property. Each node holds a display name, value text, type, internal
 * name and location. It also keeps a child collection that is filled through AddDataMember, so a
 * tree is built by creating nodes and adding children to their parents. The node reports no
 * errors, timeouts, object ids, visualizers, glyph or memory address. It is expandable when it has
 * children or when HasLazyLoadMembers is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DebuggerShared.Services;
using DebuggerShared.Services.DebugVisualizers;
using DebuggerShared.Visualizer.CompareDiffWindow.DiffBuilder;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public class JsonDebugProperty : IVsDebugPropertyAbstraction, ISupportsObjectId, ISupportsVisualizers
    {
        private string _displayName;
        private string _value;
        private string _type;
        private readonly JsonMembersCollection _members;
        private string _internalName;

        public JsonDebugProperty(string displayName, string value, string type, string internalName, string location)
        {
            _displayName = displayName;
            _value = value;
            _type = type;
            _internalName = internalName;
            _members = new JsonMembersCollection();
            Location = location;
        }

        /// <summary>
        /// Creating an object id throws NotSupportedException, deleting one does nothing, and the
        /// queries report that none exists.
        /// </summary>
        public string MakeObjectId() => throw new NotSupportedException();

        public void DeleteObjectId() {}

        public bool HasObjectId() => false;

        public bool CanHaveObjectId() => false;

        public string GetObjectIdAsText() => null;

        public IEnumerable<DebuggerVisualization> GetVisualizerInfos() => Enumerable.Empty<DebuggerVisualization>();

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public bool HasError => false;

        public bool HasTimedOut => false;

        public bool RequiresAllThreadsToRun => false;

        /// <summary>
        /// A node with no children still reports members when HasLazyLoadMembers has been set.
        /// </summary>
        public bool HasDataMembers => _members.Count > 0 || HasLazyLoadMembers;

        public bool HasLazyLoadMembers { get; set; }

        public bool RepresentsStaticType => false;

        public bool RepresentsThrowingException => false;

        public string InternalName => _internalName;

        /// <summary>
        /// The same live collection is returned whatever the flag is, so children added later show
        /// up through it.
        /// </summary>
        public IExpressionsCollection GetDataMembersCollection(bool getEvenIfNotExpandable = false) => _members;

        public Image GetGlyph() => null;

        public string GetMemoryAddress() => null;

        /// <summary>
        /// The raw string is Value with its escape sequences undone by UnescapeHelper.
        /// </summary>
        public string GetRawString() => UnescapeHelper.Unescape(Value);



        public void AddDataMember(JsonDebugProperty member) => _members.Add(member);


        public string Location { get; set; }

        /// <summary>
        /// The list is created on the first Add, so a childless node allocates nothing, and Count
        /// treats the missing list as zero.
        /// </summary>
        private class JsonMembersCollection : IExpressionsCollection
        {
            private List<JsonDebugProperty> _members;

            private string[] _memberNames;
            public IVsDebugPropertyAbstraction GetExpressionByIndex(int index)
            {
                return _members[index];
            }

            public int Count
            {
                get { return _members?.Count ?? 0; }
            }

            public string[] GetMemberNames()
            {
                // Names are computed and cached on the first call, so a member added after that
                // call is not in the returned array.
                return _members != null
                    ? _memberNames ?? (_memberNames = _members.Select(m => m.DisplayName).ToArray())
                    : Empty;
            }

            public bool IsGeneratedViaTypeProxy() => true;

            internal void Add(JsonDebugProperty member)
            {
                if (_members == null)
                {
                    _members = new List<JsonDebugProperty>();
                }

                _members.Add(member);
            }

            /// <summary>
            /// One shared empty array is returned for every node that has no members.
            /// </summary>
            private static readonly string[] Empty = new string[0];
        }
    }

}
