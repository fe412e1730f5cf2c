/*
 * Contract for listing the available compare tools and naming the selected one.
 */
using System.Collections.Generic;

 namespace DebuggerShared.Commands.Compare
{
    public interface ICompareToolsFinder
    {
        List<string> GetCompareTools();
        string GetSelectedCompareTool();
    }
}
