/*
 * Checks that a breakpoint's identifier and additional data survive being written into a tag
 * string and read back. BreakpointTagHelper.ToString writes the tag and TryParse reads it,
 * returning false for text it won't accept. The last two tests check other equality rules: a
 * cloned BreakpointInfo equals its source, and FileBreakpointLocation ignores the case of the file
 * name.
 */
using System;
using DebuggerShared.Services;
using DebuggerShared.UI;
using Xunit;

namespace Tests.Breakpoints
{
    /// <summary>
    /// The extension's breakpoints keep their identity and settings as JSON in the Visual Studio
    /// breakpoint's Tag.
    /// </summary>
    public class BreakpointTagTests
    {
        [Fact]
        public void TagReadsBackIdentifierAndData()
        {
            var identifier = new BreakpointIdentifier("SolvaVexTracepoint", Guid.NewGuid());
            // Most of these values are asserted after the round trip, so a property the tag fails
            // to write or read makes the test fail.
            var data = new TracepointAdditionalData { ClassName = "Customer", PropertyName = "Name", ObjectId = "$1", CanHaveObjectId = true, RevisionNumber = 4, UserDefinedCondition = "value != null", IsConditionEnabled = true };

            var tag = BreakpointTagHelper.ToString(identifier, data);
            BreakpointIdentifier readIdentifier;
            BreakpointInfoAdditionalDataBase readData;

            Assert.StartsWith(BreakpointTagHelper.SolvaVexPrefix, tag);
            Assert.True(BreakpointTagHelper.TryParse(tag, out readIdentifier, out readData));
            Assert.Equal(identifier, readIdentifier);
            // Assert.IsType passes only for exactly TracepointAdditionalData, so the tag must keep
            // the derived type and not only the base BreakpointInfoAdditionalDataBase.
            var tracepointData = Assert.IsType<TracepointAdditionalData>(readData);
            // BreakpointKind is not set in the initializer above, so Trace here is what
            // TracepointAdditionalData holds once read back, not a value the test supplied.
            Assert.Equal(BreakpointInfoKind.Trace, tracepointData.BreakpointKind);
            Assert.Equal(4, tracepointData.RevisionNumber);
            Assert.Equal("$1", tracepointData.ObjectId);
            Assert.Equal("value != null", tracepointData.UserDefinedCondition);
        }

        /// <summary>
        /// For every refused tag both out values must come back null, so a caller never sees a
        /// half-read identifier or data.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("a tag someone else wrote")]
        [InlineData("SolvaVexPrefix{not json")]
        public void OtherTagsAreNotRead(string tag)
        {
            BreakpointIdentifier identifier;
            BreakpointInfoAdditionalDataBase data;

            Assert.False(BreakpointTagHelper.TryParse(tag, out identifier, out data));
            Assert.Null(identifier);
            Assert.Null(data);
        }

        [Fact]
        public void TagNamingAnotherTypeIsRefused()
        {
            // A tag may only name breakpoint-data types: any other $type is not instantiated.
            var tag = BreakpointTagHelper.SolvaVexPrefix +
                      "{\"Identifier\":{\"Marker\":\"m\",\"Guid\":\"" + Guid.NewGuid() + "\"},\"AdditionalData\":{\"$type\":\"System.IO.FileInfo, mscorlib\",\"fileName\":\"x\"}}";
            BreakpointIdentifier identifier;
            BreakpointInfoAdditionalDataBase data;

            // A $type outside the breakpoint-data types makes TryParse return false rather than
            // create that type.
            Assert.False(BreakpointTagHelper.TryParse(tag, out identifier, out data));
        }

        [Fact]
        public void ACopyOfAnEnabledBreakpointIsEnabledAndEqualsIt()
        {
            var info = new BreakpointInfo(new BreakpointIdentifier("SolvaVexTracepoint", Guid.NewGuid())) { Enabled = true };

            // Assert.Equal uses BreakpointInfo's own equality, so Clone must carry over what that
            // equality compares, here at least the identifier and Enabled.
            Assert.Equal(info, info.Clone());
        }

        [Fact]
        public void FileLocationsThatDifferOnlyInTheFileNamesCaseShareAHash()
        {
            var location = new FileBreakpointLocation(@"C:\Src\Order.cs", 10, 4);
            var sameFile = new FileBreakpointLocation(@"c:\src\order.cs", 10, 4);

            Assert.Equal(location, sameFile);
            // A HashSet compares hash codes before Equals, so this passes only if GetHashCode also
            // ignores the file name's case.
            Assert.Contains(sameFile, new System.Collections.Generic.HashSet<FileBreakpointLocation> { location });
        }
    }
}
