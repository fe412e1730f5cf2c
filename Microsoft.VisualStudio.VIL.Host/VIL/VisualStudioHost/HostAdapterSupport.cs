namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// How far the debugger got fetching a module's metadata (the legacy expression evaluator's binder
    /// reports it; IDebugBinderDirect.GetMetadataStatusForModule).
    /// </summary>
    public enum METADATA_STATUS
    {
    }

    /// <summary>
    /// An async method's return frame as the legacy expression evaluator hands it over
    /// (IDebugBinderInterpCallback2.AsyncReturnStackFrame).
    /// </summary>
    public interface IVILAsyncReturnStackFrame
    {
    }
}
