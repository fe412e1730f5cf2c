/*
 * Holds one operator's settings and outcome, written and read with protobuf-net. The constructor
 * validates the indexes and fixes the operator's identity, representation, lambda count and
 * annotation count. Code in the same assembly then fills in the mutable state through internal
 * setters: whether navigating back is allowed, whether an exception was thrown and at which lambda
 * and node, whether consumed items should be shown, and the connection type.
 */
using ProtoBuf;
using System;
using GALTEZA;


namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// With SkipConstructor, protobuf-net builds instances without running the constructor, so an
    /// object read back gets neither its argument checks nor its starting values and takes every
    /// field from the stream.
    /// </summary>
    [ProtoContract(SkipConstructor = true, AsReferenceDefault = true, UseProtoMembersOnly = true)]
    public class OperationBehavior
    {
        [ProtoMember(1, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly int _operationIndex;

        [ProtoMember(2, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly ExtensionRepresentationType _representation;

        [ProtoMember(3, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private bool _canNavigateBack;

        [ProtoMember(4, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly int _numberOfLambdas;

        [ProtoMember(5, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private bool _exceptionThrown;

        /// <summary>
        /// The one optional member; it stays null until ExceptionFullName is set.
        /// </summary>
        [ProtoMember(6, DataFormat = DataFormat.FixedSize, IsRequired = false)]
        private string _exceptionFullName;

        /// <summary>
        /// Like the node index below, this stays 0 until it is set, so a 0 here does not by itself
        /// mean an exception happened; check ExceptionThrown first.
        /// </summary>
        [ProtoMember(7, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private int _exceptionThrownLambdaIndex;

        [ProtoMember(8, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private int _exceptionNodeIndex;
        
        [ProtoMember(9, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly int _numberOfAnnotations;

        [ProtoMember(10, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private bool _preferDisplayConsumedItems;

        [ProtoMember(11, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private OperationConnectionType _operationConnection;

        public OperationBehavior(int operationIndex, ExtensionRepresentationType representation, int numberOfLambdas, int numberOfAnnotations)
        {
            // Negative values throw ArgumentException, but zero is accepted, so an operator at
            // position 0 or with no lambdas is valid.
            if(operationIndex < 0)
                throw new ArgumentException("operationIndex can be between 0 to max index of operations");
            if(numberOfLambdas < 0)
                throw new ArgumentException("numberOfLambdas can be between 0 to max index of lambdas in operations");

            _operationIndex = operationIndex;
            _representation = representation;
            CanNavigateBack = true;
            _numberOfLambdas = numberOfLambdas;
            _numberOfAnnotations = numberOfAnnotations;

            // The exception fields are left at false, null and 0 until the internal setters record
            // an exception.
            _preferDisplayConsumedItems = false;
            _operationConnection = OperationConnectionType.NotSet;
        }

        public int OperationIndex
        {
            get { return _operationIndex; }
        }
        public ExtensionRepresentationType Representation
        {
            get { return _representation; }
        }
        /// <summary>
        /// Any caller can read this, but only code in the same assembly can change it, as with the
        /// other internal setters below.
        /// </summary>
        public bool CanNavigateBack
        {
            get { return _canNavigateBack; }
            internal set { _canNavigateBack = value; }
        }
        
        public int NumberOfLambdas
        {
            get { return _numberOfLambdas; }
        }
        public bool ExceptionThrown
        {
            get { return _exceptionThrown; }
            internal set { _exceptionThrown = value; }
        }

        public string ExceptionFullName
        {
            get { return _exceptionFullName; }
            internal set { _exceptionFullName = value;}
        }
        public int ExceptionThrownLambdaIndex
        {
            get { return _exceptionThrownLambdaIndex; }
            internal set { _exceptionThrownLambdaIndex = value; }
        }
        public int ExceptionNodeIndex
        {
            get { return _exceptionNodeIndex; }
            internal set { _exceptionNodeIndex = value; }
        }
        
        public int NumberOfAnnotations
        {
            get { return _numberOfAnnotations; }
        }
        
        public bool PreferDisplayConsumedItems
        {
            get { return _preferDisplayConsumedItems; }
            internal set { _preferDisplayConsumedItems = value; }
        }
        
        public OperationConnectionType OperationConnection
        {
            get { return _operationConnection; }
            internal set { _operationConnection = value; }
        }
    }
}
