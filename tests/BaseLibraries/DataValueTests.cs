using ProfilingServerShared;
using Xunit;

namespace Tests.BaseLibraries
{
    /// <summary>
    /// A value's ToString() text goes into a breakpoint condition as the C# literal that gives it.
    /// </summary>
    public class DataValueTests
    {
        [Fact]
        public void StringsBecomeCSharpLiterals()
        {
            Assert.Equal("\"a\\\"b\\\\c\\n\\t'\"".Replace("'", "\\'"), Utils.ToLiteral("a\"b\\c\n\t'"));
        }
    }
}
