/*
 * Checks a Visual Studio version with SupportsVersion, then builds an IExceptionInterceptor with
 * Create.
 */
using System;
using DebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Services.ExceptionInterceptor
{
    public interface IExceptionInterceptorFactory
    {
        bool SupportsVersion(Version visualStudioVersion);

        IExceptionInterceptor Create();
    }
}
