/*
 * Declares the enumerations that the engine wrappers hand to the native debugger engine, mostly as
 * bit values cast to uint. DebugEngine casts AttachFlags, DumpType and DumpFlags to uint before
 * passing them on. DebugClient and DebugSymbols fill in CreateFlags.DebugProcess,
 * AttachFlags.InvasiveNoInitialBreak and GetMethodFlags.Default for their shorter overloads. Only
 * EngineOptionsEnum carries the Flags attribute, but the other bit sets are still combined with |.
 */
using System;

namespace MS.Debuggers.DbgEng
{
    /// <summary>
    /// AttachProcess casts the chosen value to uint, and each member is a separate bit, so 0x8 |
    /// 0x10 gives 0x18 with both set.
    /// </summary>
    public enum AttachFlags
    {
        NonInvasive = 0x1,
        Existing = 0x2,
        NonInvasiveNoSuspend = 0x4,
        InvasiveNoInitialBreak = 0x8,
        InvasiveResumeProcess = 0x10,
    }

    public enum CreateFlags
    {
        DebugProcess = 0x1,
        DebugOnlyThisProcess = 0x2,
        CreateSuspended = 0x4,
        CreateNewConsole = 0x10,
        StackSizeParamIsAReservation = 0x10000,
        InheritCallerPriority = 0x20000,
        NoDebugHeap = 0x400,
        ProcessThroughRTL = 0x10000,
    }

    public enum DbgExpressionType
    {
        MASM = 0,
        CPP = 1,
    }

    /// <summary>
    /// Invalid is 0, so a default-initialized DbgValueType reads as Invalid; the other members
    /// count up by one from 1 to 11.
    /// </summary>
    public enum DbgValueType
    {
        Invalid = 0,
        Integer8 = 1,
        Integer16 = 2,
        Integer32 = 3,
        Integer64 = 4,
        Float32 = 5,
        Float64 = 6,
        Float80 = 7,
        Float82 = 8,
        Float128 = 9,
        Vector64 = 10,
        Vector128 = 11,
    }

    public enum DebugEvent
    {
        Breakpoint = 0x1,
        Exception = 0x2,
        CreateThread = 0x4,
        ExitThread = 0x8,
        CreateProcessW = 0x10,
        ExitProcess = 0x20,
        LoadModule = 0x40,
        UnloadModule = 0x80,
        SystemError = 0x100,
        SessionStatus = 0x200,
        ChangeDebuggeeState = 0x400,
        ChangeEngineState = 0x800,
        ChangeSymbolState = 0x1000,
    }

    public enum DebugExecuteFlags
    {
        Default = 0,
        Echo = 0x1,
        NotLogged = 0x2,
        NoRepeat = 0x4,
    }

    /// <summary>
    /// The uint base type lets Ambient hold 0xFFFFFFFF. SendMask 7 covers the low three bits that
    /// hold the target values 0 to 4, and NotLogged and OverrideMask sit above it: AllOtherClients
    /// | NotLogged is 10, and 10 &amp; 7 gives back 2.
    /// </summary>
    public enum DebugOutputControl : uint
    {
        ThisClient = 0,
        AllClients = 1,
        AllOtherClients = 2,
        Ignore = 3,
        LogOnly = 4,
        SendMask = 7,
        NotLogged = 8,
        OverrideMask = 0x10,
        Ambient = 0xFFFFFFFF,
    }

    public enum DumpFlags
    {
        FullMemory = 0x1,
        HandleData = 0x2,
        UnloadedModules = 0x4,
        IndirectMemory = 0x8,
        DataSegments = 0x10,
        FilterMemory = 0x20,
        FilterPaths = 0x40,
        ThreadData = 0x80,
        PrivateRWMemroy = 0x100,
        NoOptionalData = 0x200,
        FullMemoryInfo = 0x400,
        ThreadInfo = 0x800,
        CodeSegments = 0x1000,
    }

    /// <summary>
    /// Default is Small (0x400) plus bit 0x1, and Full is Small plus bit 0x2; WriteDumpFile passes
    /// the value as a uint next to DumpFlags.
    /// </summary>
    public enum DumpType
    {
        Default = 0x401,
        Small = 0x400,
        Full = 0x402,
    }

    public enum EngCreateFlags
    {
        Default = 0,
        InheritHandles = 0x1,
        UseVerifierFlags = 0x2,
        UseImplicitCommandLine = 0x4,
    }

    /// <summary>
    /// Flags makes ToString list every set member, so 0x60 prints as "InitialBreak,
    /// InitialModuleBreak".
    /// </summary>
    [Flags]
    public enum EngineOptionsEnum
    {
        IgnoreDbghelpVersion = 0x1,
        IgnoreExtensionVersions = 0x2,
        AllowNetworkPaths = 0x4,
        DisallowNetworkPaths = 0x8,
        IgnoreLoaderExceptions = 0x10,
        InitialBreak = 0x20,
        InitialModuleBreak = 0x40,
        FinalBreak = 0x80,
        NoExecuteRepeat = 0x100,
        FailIncompleteInformation = 0x200,
        AllowReadOnlyBreakpoints = 0x400,
        SynchronizeBreakpoints = 0x800,
        DisallowShellCommands = 0x1000,
        QuietMode = 0x2000,
        DisableManagedSupport = 0x4000,
        DisableModuleSymbolLoad = 0x8000,
        DisableExecutionCommands = 0x10000,
    }

    /// <summary>
    /// Default 0 is what the short GetModuleByModuleName overload passes, along with start index 0.
    /// </summary>
    public enum GetMethodFlags
    {
        Default = 0,
        NoLoadedModules = 0x1,
        NoUloadedModules = 0x2,
    }

    public enum ModuleFlags
    {
        Unloaded = 0x1,
        UserMode = 0x2,
        BadChecksum = 0x10000,
    }

    public enum ModuleNameType
    {
        Image = 0,
        Module = 1,
        LoadedImage = 2,
        SymbolFile = 3,
        MappedImage = 4,
    }

    public enum SymbolMode
    {
        NoType = 0,
        Coff = 1,
        CodeView = 2,
        Pdb = 3,
        Export = 4,
        Deferred = 5,
        Sym = 6,
        Dia = 7,
    }

    public enum TypeOptions
    {
        UnicodeDisplay = 0x1,
        LongStatusDisplay = 0x2,
        ForceRadisOutput = 0x4,
        MatchMaxsize = 0x8,
    }
}
