/*
 * Collects entries as parallel lists of node id and value index, with a separate list of node ids
 * for entries that represent exceptions.
 */
using System.Collections.Generic;

namespace SolvaVex.Debugger.Probe.Predict
{
    public class PredictValues
    {
        public List<int> NodeIds { get; private set; }
        public List<int> ValueIds { get; private set; }

        public List<int> ExceptionIds { get; private set; }

        public PredictValues()
        {
            this.NodeIds = new List<int>();
            this.ValueIds = new List<int>();
            this.ExceptionIds = new List<int>();
        }

        public void Add(int nodeId, int valueId, bool representException)
        {
            this.NodeIds.Add(nodeId);
            this.ValueIds.Add(valueId);
            // Exception entries also go into both main lists, keeping positions aligned.
            if (representException)
                this.ExceptionIds.Add(nodeId);
        }
    }
}
