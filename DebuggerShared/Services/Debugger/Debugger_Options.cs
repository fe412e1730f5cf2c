/*
 * Managed definitions of debugger types: an option list, breakpoint filter, edit and kind enums, a
 * data tip identity struct, and COM interfaces for breakpoint change notices, data tip callbacks
 * and reading a breakpoint tree. The COM interfaces are matched to native code by GUID and by
 * vtable order. Their members must therefore keep the shown order and signatures. Structs and
 * enums that pass through them must keep their layout and values. Nothing here holds state or runs
 * logic; only getters, callbacks and constants are declared.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Debugger
{
    // Debug options
    public enum DEBUGGER_OPTIONS
    {
        /// <summary>
        /// Members carry no explicit values, so each one equals its position counting from 0. This
        /// member is 0 and the next is 1. Inserting, removing or reordering any member shifts the
        /// value of every member after it.
        /// </summary>
        Option_ConfirmDeleteAllBreakpoints,
        Option_StopAllProcesses,
        Option_StopOnExceptionCrossingManagedBoundary,
        Option_EnableAddressLevelDebugging,
        Option_ShowDisassemblyWhenNoSource,
        Option_EnableBreakpointConstraints,
        Option_UseExceptionHelper,
        Option_AutoUnwindOnException,
        Option_JustMyCode,
        Option_ShowNonPublicMembers,
        Option_WarnIfNoUserCodeOnLaunch,
        Option_FrameworkSourceStepping,

        Option_WarnAboutSymbolCacheDuringRemoteManagedDebugging,
        Option_EnableStepFiltering,               // Enable/disable stepping filter rules.

        Option_WarnOnStepFilter,                  // Warning message when stepping into filter function

        Option_AllowImplicitFuncEval,             // Allow all func-eval.

        Option_AllowToString,                     // Allow property funceval in watch windows.

        Option_UseSourceServer,                   // Whether or not to use the source server
        Option_ShowSourceServerDiagnostics,       // Whether or not to show source server diagnostics in the debug output window

        Option_AlwaysColorMarkerText,             // Whether or not markers like "Loading source..." should have colored text
        Option_UseDocumentChecksum,               // Whether or not to assume a single document file on disk
        Option_OutputToImmediate,
        Option_ShowRawStructures,                 // Whether or not to show raw structures (only C++)

        Option_DisableJITOptimization,            // Whether or not to supress JIT Optimization

        Option_ShowNoSymbolsDialog,

        Option_ShowScriptDebuggingDisabledDialog,

        Option_EnableILInterpreterMinidump,

        Option_EnableILInterpreterLive,

        Option_HexDisplay,

        Option_HexInput,

        Option_MapClientBreakpoints,

        Option_AddUnmappedBreakpointAtMappedLocation,

        Option_StepIntoOnRestart,

        // Whether or not to enable Edit and Continue

        Option_ENCEnable,

        Option_ENCApplyChangesOnContinue,

        Option_ENCWelcome,

        // Whether or not to show a warning when code has edits that otherwise need to be connsolidated

        Option_ENCStaleCodeWarning,

        // Whether or not to perform cache pre-compile during application of edit and continue edits

        Option_ENCPrecompile,

        // Whether or not to use a new MREF relink approach

        Option_ENCRelink,

        // behavior when edits are made when an ENC-unsupported scenario is detected

        Option_NOENCAllowEdits,

        Option_NOENCIgnore,

        Option_NOENCRebuild,

        Option_ENCEnableWhenRemoteDebugging,

        Option_ConfirmFoundFiles,

        Option_DisasmLineNumbers,
        Option_ModulesShowAll,

        Option_UseCodeSense,

        Option_DisasmFields,
        Option_CallStackViewOptions,
        Option_ShowExternalCode,
        Option_SourceStepUnit,
        Option_DisasmStepUnit,

        Option_CrossThreadCallStack,
        Option_ShowOnlyFlaggedThreads,
        Option_ConcurrencySupport,

        Option_GuessAtThreadNames,

        Option_ShowOtherThreadIpMarkers,

        Option_ShowThreadCategory,
        Option_SaveRemoteDumps,

        /// <summary>
        /// These timeout and timer members are plain ordinals like the rest. The enum stores
        /// identifiers only, never durations.
        /// </summary>
        Option_LongEvalTimeout,
        Option_NormalEvalTimeout,
        Option_QuickwatchTimeout,
        Option_DataTipTimeout,

        Option_AutosReturnValsTimeout,
        Option_AutosRegistersTimeout,
        Option_LocalsTimeout,
        Option_RegistersTimeout,
        Option_AddressExpressionTimeout,

        Option_ScriptDocsTimeout,

        Option_ImmediateWindowTimeout,

        Option_SetValueTimeout,

        Option_TreeGridRePaintTimer,
        Option_TreeGridBusyPaintTimer,

        Option_ModulesWindowUpdateTimer,

        Option_TreeGridDelayOnEnterTimer,

        Option_DelayTreeGridPaintOnBreak,       // do not repaint right away when entering break mode.

        Option_ShowNonprintableCharsAsGlyphs,

        Option_ShowSystemProcesses,
        Option_ShowProcessesFromAllSessions,

        Option_EnhancedDataTips,
        Option_DataTipDismissalSensitivity,
        Option_DataTipKeyboardDismissal,

        Option_UserSpecifiedEngines,

        Option_OutputOnException,
        Option_OutputOnStepFilter,
        Option_OutputOnModuleLoad,
        Option_OutputOnModuleUnload,
        Option_OutputOnModuleSymbolSearch,
        Option_OutputOnProcessDestroy,
        Option_OutputOnThreadDestroy,
        Option_OutputOnOutputDebugString,
        Option_OutputOnDebuggerMessage,

        Option_VariableWindowIcons,

        Option_DisableAttachSecurityWarning,
        Option_LoadDllExports,
        Option_NativeRPC,

        Option_AllowSideEffectEval,

        Option_LoadSymbolsWhenSettingsChanged,

        Option_SymbolUseExcludeList,
        Option_SymbolsAlwaysLoadAdjacent,
        Option_DontForceCacheOnManualLoad,
        Option_SymbolUseMSSymbolServers,
        Option_AutoLoadFromSymbolPath,

        Option_OneClickEdit,
        Option_OfferArrayExpansion,
        Option_VariableWindowPromptOnLargeExpansion,
        Option_VariableWindowMaxSupportedChildren,

        Option_PromptToAddSourceToIgnoreList,

        Option_OwnerDrawDebugLocationToolbar,
        Option_EnableSelectedBreakpointHighlight,
        Option_DisableUniscribe,
        Option_ShowParallelStacksBottomUp,
        Option_ThreadsWindowGroupingColumn,
        Option_ThreadsWindowVisibleColumns,
        Option_ThreadsWindowShowTipWhenCallStackExpanded,

        Option_AllowDesignModePinning,

        Option_CallStackParamToString,

        Option_CheckRDTForFilesFirst,

        Option_AllowSourceServerInPartialTrust,

        Option_ENCEnableCrossUser,

        Option_ENCEnableNative,

        Option_OpenNewFilesProvisionally,

        Option_ForceRealFuncEval,

        Option_ShowOnlyCurrentProcess,

        Option_GpuRaceHazardsAllowSame,

        Option_DisasmToolbarIsExpanded,

        Option_AlwaysRunUntrustedSourceServerCommands,

        Option_DebugEngineCompatibilityMode,

        Option_CallStackViewOptionsEx,

        /// <summary>
        /// These two are consecutive ordinals, not bit flags, so they name separate options and are
        /// not meant to be combined with a bitwise OR.
        /// </summary>
        Option_ManagedDebugEngineCompatibilityMode_Normal,
        Option_ManagedDebugEngineCompatibilityMode_ProductInstalled,

        Option_ManagedMemoryViewCollapseSmallObjects,

        Option_NativeDebugEngineCompatibilityMode,

        Option_ManagedMemoryViewHideUndeterminedTypes,

        Option_ManagedMemoryViewJustMyCode,

        Option_UseLegacyManagedEE,

        Option_ShowClrCustomVisualizerSecurityWarning,

        Option_EnableNativeDebugHeap,

        Option_EnableXamlVisualDiagnostics,

        Option_EnableXamlVisualDiagnosticsPreviewSelection,
        Option_EnableXamlVisualDiagnosticsInAppMenu,

        Option_EnableDiagnosticToolsWindow,

        Option_EnableIntelliTrace,

        Option_PerformanceTipsEnableSysTime,

        Option_TextVisualizerStringLimit,

        Option_ExceptionDescriptionMessageLimit,

        /// <summary>
        /// LastOption comes after every real option, so its value equals the number of options
        /// above it. It can bound a loop or size an array indexed by option. New options must go
        /// above it to keep that true.
        /// </summary>
        LastOption
    }

    // Filter criteria for AD7 Breakpoint Enumerator.
    public enum BREAKPOINT_FILTER_TYPE
    {
        /// <summary>
        /// NONE takes the value 0, which is also the default of this enum, so an unset field reads
        /// as NONE. The other members follow as 1 through 5 in the order listed.
        /// </summary>
        NONE,
        IS_ENABLED,
        IS_CONDITION,
        IS_HIT_COUNT,
        IS_CONSTRAINTS,
        IS_ACTION,
    }

    /// <summary>
    /// A COM interface based on IUnknown. The runtime matches it by this GUID and calls its members
    /// by vtable slot, so renaming a method is harmless but reordering or adding methods breaks the
    /// binding.
    /// </summary>
    [ComImport, Guid("405E9EA6-4CD0-404C-927F-477BF8E09696"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBreakpointEvents
    {
        /// <summary>
        /// With PreserveSig, the int is returned as a raw HRESULT instead of being turned into an
        /// exception. An implementation returns 0 for success and a failure code otherwise.
        /// </summary>
        [PreserveSig]
        int Changed();

    }

    /// <summary>
    /// Values are implicit: Edit_Location is 0, Edit_Condition 1, Edit_HitCount 2, Edit_Constraint
    /// 3, Edit_Action 4, Edit_Labels 5 and Edit_Export 6. Reordering the members changes these
    /// numbers.
    /// </summary>
    public enum BREAKPOINT_EDIT_OPERATION
    {

        Edit_Location,           // Edit the location of the breakpoint
        Edit_Condition,          // Edit the breakpoint condition
        Edit_HitCount,           // Edit the hit count of the breakpoint.
        Edit_Constraint,         // Edit the breakpoint constraint
        Edit_Action,             // Edit the breakpoint action

        Edit_Labels,             // Edit the breakpoint labels
        Edit_Export

    };

    /// <summary>
    /// Values are written out explicitly, so they stay fixed if members are reordered.
    /// IBreakpoint.Type returns this enum, so the numbers must match those produced on the native
    /// side.
    /// </summary>
    public enum EBreakpointType
    {
        /// <summary>
        /// Zero is also default(EBreakpointType), so an uninitialised value reads as
        /// NoBreakpointType.
        /// </summary>
        NoBreakpointType = 0,     // Invalid breakpoint
        PendingBreakpoint = 1,    // Breakpoint with null arena.
        BoundBreakpoint = 2,      // Breakpoint with arena.
        ErrorBreakpoint = 3,      // Breakpoint with error.
        WarningBreakpoint = 4,    // Breakpoint with warning.
        BreakpointGroup = 5,      // Not a leaf breakpoint
        /// <summary>
        /// One past the last real kind (0 to 5). It works as an exclusive upper bound when checking
        /// whether a value is a valid type.
        /// </summary>
        EBreakpointType_LAST = 6
    };

    /// <summary>
    /// Sequential layout with 8-byte packing fixes the field order and alignment, so an array of
    /// these can be passed to native code by pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct DataTipIdentity
    {
        /// <summary>
        /// Marshalled as a BSTR, so the string is converted to and from a length-prefixed native
        /// string at the call boundary.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string moniker;
        /// <summary>
        /// Unsigned 32-bit, so it cannot hold negative values.
        /// </summary>
        public uint position;
    };

    /// <summary>
    /// Callback interface. Each method receives the data tip's identity as an array and the
    /// property info being shown. Slot order follows declaration order, so the three methods must
    /// stay in this sequence.
    /// </summary>
    [ComImport, Guid("C7097399-F1BF-4C37-ABEC-44A787170A46"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDataTipEvents
    {
        /// <summary>
        /// Id arrives as a C-style array pointer (LPArray) rather than a SAFEARRAY. TearOff alone
        /// also receives a screen rectangle as four ints: position first, then size.
        /// </summary>
        [PreserveSig]
        int TearOff([ComAliasName("Microsoft.VisualStudio.Debugger.Interop.Internal.DataTipIdentity"), In, MarshalAs(UnmanagedType.LPArray)] DataTipIdentity[] Id, [ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO"), In] DEBUG_PROPERTY_INFO info, [In] int screenX, [In] int screenY, [In] int width, [In] int height);
        
        /// <summary>
        /// Has the same identity and info parameters as TearOff but no geometry. The int result is
        /// returned unchanged as an HRESULT.
        /// </summary>
        [PreserveSig]
        int UndoTearOff([ComAliasName("Microsoft.VisualStudio.Debugger.Interop.Internal.DataTipIdentity"), In, MarshalAs(UnmanagedType.LPArray)] DataTipIdentity[] Id, [ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO"), In] DEBUG_PROPERTY_INFO info);
        
        /// <summary>
        /// Same parameters as UndoTearOff. The HRESULT is passed back unchanged.
        /// </summary>
        [PreserveSig]
        int Closing([ComAliasName("Microsoft.VisualStudio.Debugger.Interop.Internal.DataTipIdentity"), In, MarshalAs(UnmanagedType.LPArray)] DataTipIdentity[] Id, [ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO"), In] DEBUG_PROPERTY_INFO info);
    }

    #region SPEC_COMPLIANT

    /// <summary>
    /// Contains information about a debugger breakpoint.
    /// </summary>
    [ComImport, Guid("17AE185F-980F-4262-A3F0-0D3DEB2CF79A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBreakpoint
    {
        // Code contexts where the breakpoint is binding to. 
        [DispId(1610678272)]
        IDebugCodeContext2 CodeContext
        {
            // InternalCall with the Runtime code type marks the getter as supplied by the
            // runtime's COM call path. No managed body exists, and reading the property calls into
            // the native object.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        // Breakpoint type.
        [DispId(1610678273)]
        [ComAliasName("Microsoft.VisualStudio.Debugger.Interop.Internal.EBreakpointType")]
        EBreakpointType Type
        {
            // The return alias ties the value to the native enum name. It is received as
            // EBreakpointType, so its numbers must line up with the explicit values declared
            // above.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: ComAliasName("Microsoft.VisualStudio.Debugger.Interop.Internal.EBreakpointType")]
            get;
        }

        // Parent breakpoint
        [DispId(1610678274)]
        IBreakpoint Parent
        {
            // Returns the same interface type, so a caller can walk upward from a breakpoint
            // through its parents.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        // Is this breakpoint enabled?  (Return 0 or 1)
        [DispId(1610678275)]
        int IsEnabled
        {
            // The result is an int, not a bool, so test it with != 0 instead of relying on a
            // marshalled boolean conversion.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        // Child breakpoints
        [DispId(1610678276)]
        Array Children
        {
            // Comes back as a SAFEARRAY of IUnknown, typed only as Array. Each element is a COM
            // object, and casting it to IBreakpoint makes the runtime query for that interface.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
            get;
        }
         }

    #endregion  // SPEC_COMPLIANT
}
