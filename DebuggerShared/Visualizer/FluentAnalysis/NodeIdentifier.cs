/*
 * Identifies a node by three integers: the operator index, the lambda index within that operator,
 * and the position inside that lambda. Equality compares all three fields. The == and != operators
 * handle nulls themselves, GetHashCode combines the fields, ToLambdaIdentifier drops the position
 * to give a lambda-level key, and Clone makes a copy that compares equal.
 */
using System;
using System.Xml.Schema;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public class NodeIdentifier : IEquatable<NodeIdentifier>, ICloneable
    {
        private readonly int _operatorIndex;
        private readonly int _lambdaIndex;
        private readonly int _indexInOperatorLambda;

        public NodeIdentifier(int operatorIndex, int lambdaIndex, int indexInOperatorLambda)
        {
            _operatorIndex = operatorIndex;
            _lambdaIndex = lambdaIndex;
            _indexInOperatorLambda = indexInOperatorLambda;
        }

        public int OperatorIndex => _operatorIndex;

        public int LambdaIndex => _lambdaIndex;

        public int IndexInOperatorLambda => _indexInOperatorLambda;

        public bool Equals(NodeIdentifier other)
        {
            if (other is null)
            {
                return false;
            }

            // Two identifiers are equal only when all three indices match, whichever instance each
            // one is.
            return _operatorIndex == other._operatorIndex && _lambdaIndex == other._lambdaIndex && _indexInOperatorLambda == other._indexInOperatorLambda;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a plain NodeIdentifier through this overload.
            if (obj is null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((NodeIdentifier)obj);
        }

        public static bool operator ==(NodeIdentifier first, NodeIdentifier second)
        {
            // Two null operands count as equal and exactly one null as unequal, so Equals is never
            // called on a null reference.
            if (first is null)
            {
                if (second is null)
                {
                    return true;
                }
                return false;
            }

            if (second is null)
            {
                return false;
            }

            return first.Equals(second);
        }

        public static bool operator !=(NodeIdentifier first, NodeIdentifier second)
        {
            return !(first == second);
        }

        public LambdaIdentifier ToLambdaIdentifier()
        {
            // Keeps only OperatorIndex and LambdaIndex, so nodes at different positions in the
            // same lambda give lambda identifiers with the same values.
            return new LambdaIdentifier { OperationIndex = OperatorIndex, LambdaIndex = LambdaIndex };
        }

        public override int GetHashCode()
        {
            // XOR of the three fields: equal identifiers always hash alike, but distinct ones can
            // collide, for example (1,2,0) and (3,0,0) both give 3.
            return _operatorIndex ^ _lambdaIndex ^ _indexInOperatorLambda;
        }

        public object Clone()
        {
            // Returns a new instance with the same three indices, which compares equal to the
            // original.
            return new NodeIdentifier(_operatorIndex, _lambdaIndex, _indexInOperatorLambda);
        }
    }
}
