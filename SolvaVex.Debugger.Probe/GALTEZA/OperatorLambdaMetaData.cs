/*
 * Holds an immutable record of where a lambda sits in a query chain: the operation's index, the
 * operator's name, the lambda's index within that operation and optional text. Every shorter
 * constructor chains to the four-argument one, so an omitted lambda index becomes 0 and omitted
 * text becomes an empty string.
 */
namespace GALTEZA
{
    public struct OperatorLambdaMetaData
    {
        public readonly int    OperationIndex;
        public readonly int    LambdaIndex;
        public readonly string OperatorName;
        public readonly string OperationText;

        public OperatorLambdaMetaData(int operationIndex, string name) : this(operationIndex, name, string.Empty) { }
        public OperatorLambdaMetaData(int operationIndex, string name, string operationText) : this(operationIndex, name, 0, operationText) { }
        public OperatorLambdaMetaData(int operationIndex, string name, int lambdaIndex) : this(operationIndex, name, lambdaIndex, string.Empty) { }
        public OperatorLambdaMetaData(int operationIndex, string name, int lambdaIndex, string operationText)
        {
            OperationIndex = operationIndex;
            OperatorName   = name;
            LambdaIndex    = lambdaIndex;
            OperationText  = operationText;
        }

        /// <summary>
        /// Derives a value for another lambda of the same operator. The index and name are copied,
        /// but the source's text is not, so the text is empty unless it is given.
        /// </summary>
        public OperatorLambdaMetaData(OperatorLambdaMetaData lambdaMetaData, int lambdaIndex) : this(lambdaMetaData, lambdaIndex, string.Empty) { }
        public OperatorLambdaMetaData(OperatorLambdaMetaData lambdaMetaData, int lambdaIndex, string operationText)
        {
            OperationIndex = lambdaMetaData.OperationIndex;
            OperatorName   = lambdaMetaData.OperatorName;
            LambdaIndex    = lambdaIndex;
            OperationText  = operationText;
        }
    }
}
