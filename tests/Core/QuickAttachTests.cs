using System.Collections.Generic;
using DebuggerShared.Visualizer.QuickAttach;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// Quick attach keeps its recent targets as a list of process names; each one's place is its
    /// shortcut (Ctrl+1..9), so recording must never renumber the targets already there.
    /// </summary>
    public class QuickAttachTests
    {
        [Fact]
        public void ANewTargetGoesAfterTheOthersSoTheirShortcutsStay()
        {
            var recent = new List<string> { "devenv", "w3wp" };

            var status = QuickProcessAttachEngine.RecordAttachment(recent, "MyService");

            Assert.Equal(RecordAttachStatus.Succeed, status);
            Assert.Equal(new[] { "devenv", "w3wp", "MyService" }, recent);
        }

        [Fact]
        public void KnownBlankOrOverflowingNamesAreNotRecorded()
        {
            var recent = new List<string> { "a", "b", "c", "d", "e", "f", "g", "h" };

            Assert.Equal(RecordAttachStatus.AlreadyExist, QuickProcessAttachEngine.RecordAttachment(recent, "c"));
            Assert.Equal(RecordAttachStatus.WrongName, QuickProcessAttachEngine.RecordAttachment(recent, " "));
            Assert.Equal(RecordAttachStatus.Succeed, QuickProcessAttachEngine.RecordAttachment(recent, "i"));
            // Nine shortcuts, nine targets: the tenth waits until the user deletes one.
            Assert.Equal(RecordAttachStatus.RecordContainerIsFull, QuickProcessAttachEngine.RecordAttachment(recent, "j"));
            Assert.Equal(9, recent.Count);
        }
    }
}
