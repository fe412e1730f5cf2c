/*
 * Defines three DkmDataItem payloads that hold integer data: an array of epochs, a single epoch,
 * and an array of indices read by position.
 */
using Microsoft.VisualStudio.Debugger;

namespace SolvaVex.ConcordComponent
{
    internal class InitialPredictionArray : DkmDataItem
    {
        public int[] ResultsEpochs { get; }
        /// <summary>
        /// Leaves ResultsEpochs null.
        /// </summary>
        public InitialPredictionArray()
        {

        }
        public InitialPredictionArray(int[] resultsEpochs)
        {
            ResultsEpochs = resultsEpochs;
        }
    }

    public class PredictionEpochInfo : DkmDataItem
    {
        public int Epoch { get; }
        public PredictionEpochInfo(int epoch)
        {
            Epoch = epoch;
        }
    }


    public class PredictionEpochResultIndices : DkmDataItem
    {
        private int[] indices;

        /// <summary>
        /// An out-of-range index throws IndexOutOfRangeException from the array.
        /// </summary>
        public int this[int ix] => indices[ix];

        public PredictionEpochResultIndices(int[] indices)
        {
            this.indices = indices;
        }
    }
}
