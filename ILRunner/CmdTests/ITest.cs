namespace CmdTests
{
    // Common test interface for CMD and LMR tests
    public interface ITest
    {
        // this assert method should be used when doing data validation

        void Assert(bool b, string message);
        bool AssertOnUserAssertFailed { get; }
    }
}
