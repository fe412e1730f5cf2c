using ProtoBuf;
using GALTEZA;


namespace DebuggerShared.Visualizer.FluentAnalysis
{
    //This is a wrapper for Node to avoid using external objects that will not be serialized
    //to disk for instance if we want to serialize the graph it's a problem to serialize the node's value:
    // 1. when the value is type that must be serialize- like in Enumerable.Range the value is Int64.
    // 2. when the value returned from third party object that cannot be serialize then it's impossible to serialize it. 
    [ProtoContract(SkipConstructor = true, AsReferenceDefault = true, UseProtoMembersOnly = true)]
    public class FlowNode
    {

        [ProtoMember(1, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly int _index;
        [ProtoMember(2, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly int _operatorIndex;
        [ProtoMember(3, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly int _lambdaIndex;
        [ProtoMember(4, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly bool _realNode;
        private readonly IWrapper _wrapper;

        public FlowNode(int index, string operatorTitle, int operatorIndex, int lambdaIndex, IWrapper wrapper, bool realNode)
        {
            _index = index;
            _operatorIndex = operatorIndex;
            _lambdaIndex = lambdaIndex;
            _wrapper = wrapper;
            _realNode = realNode;
            _wrapper.FlowNode = this;

        }
        public int Index
        {
            get { return _index; }
        }
        public IWrapper Wrapper
        {
            get { return _wrapper; }
        }
        /// <summary>
        /// The item the node stands for; null in a graph read back from a file, which keeps no
        /// wrappers.
        /// </summary>
        public object Payload
        {
            get { return _wrapper?.Payload; }
        }
        public int OperatorIndex
        {
            get { return _operatorIndex; }
        }
        public bool RealNode
        {
            get { return _realNode; }
        }
        public int LambdaIndex
        {
            get { return _lambdaIndex; }
        }
    }
}
