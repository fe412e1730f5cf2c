/*
 * One step a woven proxy's call passes through before it reaches its implementation.
 */
namespace GALTEZA.Debugger.Probe.StaticProxy.Interceptor
{
    public interface IDynamicInterceptor
    {
        /// <summary>
        /// Handles the call; calling invocation.Proceed() hands it on to the next interceptor or,
        /// after the last one, to the implementation.
        /// </summary>
        void Intercept(IInvocation invocation);
    }
}
