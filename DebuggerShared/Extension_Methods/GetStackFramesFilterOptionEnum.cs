/*
 * Three named filter options, None being the first and default value.
 */
using EnvDTE;

namespace DebuggerShared.Extension_Methods
{
    public enum GetStackFramesFilterOptionEnum
    {
        None,
        IncludeHiddenFrames,
        ExcludeExternalCode
    }
}
