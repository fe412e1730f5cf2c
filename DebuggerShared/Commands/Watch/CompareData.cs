/*
 * Holds a name and a content object of any type. Both are set once in the constructor and are
 * read-only from outside.
 */
namespace DebuggerShared.Commands.Watch
{
    public class CompareData
    {
        public CompareData(string compareContentName, object compareContent)
        {
            Data = compareContent;
            Name = compareContentName;
        }

        public object Data { get; private set; }
        public string Name { get; private set; }
    }
}
