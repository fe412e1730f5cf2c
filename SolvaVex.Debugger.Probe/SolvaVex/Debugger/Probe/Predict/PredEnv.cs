/*
 * Holds plain data carriers for prediction. A Submission pairs two required code strings. A
 * ValueAndIteration ties a value id to the loop iteration it was recorded in, and only those two
 * numbers are serialized. ValuesAndBooleans holds two arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace SolvaVex.Debugger.Probe.Predict
{
    public class Submission
    {
        public Submission(string instrumentedCode, string evalCode)
        {
            // A null argument throws ArgumentNullException, so both properties are always
            // non-null.
            InstrumentedCode = instrumentedCode ?? throw new ArgumentNullException(nameof(instrumentedCode));
            EvalCode = evalCode ?? throw new ArgumentNullException(nameof(evalCode));
        }

        public string InstrumentedCode { get; }

        public string EvalCode { get; }
    }

    [DebuggerDisplay("{Value}", Name = "[{Iteration}]", Type = "{Value.GetType().FullName}")]
    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class ValueAndIteration
    {
        /// <summary>
        /// Not a ProtoMember, so it keeps the placeholder text after deserialization until
        /// something assigns it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public object Value { get; set; } = "Not yet initialized";

        public ValueAndIteration(int valueId, int iteration)
        {
            ValueId = valueId;
            Iteration = iteration;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [ProtoMember(1, DataFormat = DataFormat.FixedSize)]
        public int ValueId { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [ProtoMember(2, DataFormat = DataFormat.FixedSize)]
        public int Iteration { get; set; }
    }

    public class ValuesAndBooleans
    {
        /// <summary>
        /// Both sequences are copied into arrays at once, so later changes to the sources do not
        /// show here.
        /// </summary>
        public ValuesAndBooleans(IEnumerable<bool> booleans, IEnumerable<ValueAndIteration> values)
        {
            Booleans = booleans.ToArray();
            Values = values.ToArray();
        }

        public bool[] Booleans { get; }

        public ValueAndIteration[] Values { get; }
    }
}
