using System;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
  public static class TestOptions
  {
    /// <summary>
    /// True if tests are running under xUnit or similar, to help differentiate legitimate InternalErrors from those that can occur if optimizations do not match expectations in unit tests.
    /// </summary>
    public static bool IsRunningUnitTest { get; set; }
    /// <summary>
    /// Set true to force disable side effect tracking.
    /// </summary>
    public static bool ForceDisableSideEffectsTracking { get; set; }
    /// <summary>
    /// Set this to false by default, and to true only in tests that need to cross-check AppDomain.Id values with native ICorDebugAppDomains for legacy reasons.
    /// </summary>
    public static bool CrossCheckAppDomainIdsWithNativeEE { get; set; }
	/// <summary>
    /// If true, on InternalInterpreterErrors, we will create an exception that tries to gather diagnostic information (including things like IL offset, PC, expression to evaluate, variables, stack trace).
    /// </summary>
	public static bool ShowDiagnosticInformationOnInternalInterpreterError { get; set; }
  }
}
