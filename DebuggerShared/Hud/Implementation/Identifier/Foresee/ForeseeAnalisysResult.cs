/*
 * Analysis outcomes: success, or one of three unsupported cases.
 */
namespace DebuggerShared.Hud.Implementation.Identifier.Foresee
{
  public enum ForeseeAnalisysResult
  {
    Success,

    EnumerableTypeNotSupported,

    Procces64BitNotSupported,

    VisualStudio2010And2012And2015NotSupported
  }
}
