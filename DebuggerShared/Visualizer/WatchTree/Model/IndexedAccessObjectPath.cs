/*
 * Describes an object path that picks a child by its position in a value's DataMembers list rather
 * than by name. The display name and star ID come from the member at that position in the parent
 * value captured at construction. EvaluateFor applies the same position to whatever value it is
 * given.
 */
using System;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public class IndexedAccessObjectPath : ObjectPath
    {
        private readonly IDataValue _parentVariable;
        private readonly int _memberIndex;

        public IndexedAccessObjectPath(
                IDataValue parentVariable, 
                string parentType, 
                int memberIndex)
                : base(parentType)
        {
            this._parentVariable = parentVariable;
            this._memberIndex = memberIndex;
        }

        public override string DisplayName => this.EvaluateFor(this._parentVariable, false).DisplayName;

        public int MemberIndex => this._memberIndex;

        public override string UniqueID
        {
            // The index as a string is the identity, and the setter discards anything assigned.
            get { return this._memberIndex.ToString(); }
            set {}
        }

        private IDataValue ExtractMember()
        {
            return this._parentVariable.DataMembers[this._memberIndex];
        }

        public override string InternalName
        {
            get { return DisplayName; }
            set { throw new NotSupportedException(); }
        }

        public override IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions)
        {
            // Example with three members: index 2 yields the third member, and index 3 yields
            // MissingDataValue. A missing parent value also yields MissingDataValue.
            if ((variable.DataMembers.Count < this._memberIndex) || (variable is MissingDataValue))
                return MissingDataValue.Instance;

            if (this._memberIndex < variable.DataMembers.Count)
            {
                return variable.DataMembers[this._memberIndex];
            }
            else
            {
                return MissingDataValue.Instance;
            }
        }

        public override string GetStarID()
        {
            return ExtractMember().DisplayName;
        }
    }
}
