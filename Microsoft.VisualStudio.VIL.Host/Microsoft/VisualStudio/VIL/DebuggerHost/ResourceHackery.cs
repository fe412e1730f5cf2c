/*
 * Provides localized message formats through a lazily created ResourceManager for this assembly's
 * resource set, and declares interop structures and enums that mirror ICorDebug's native
 * definitions. Each string property looks up its key using the culture held in Culture, which is
 * shared static state set by callers. Structures are laid out sequentially, the C# default, so
 * their fields marshal in declared order; some also cap packing at 4 bytes.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.VisualStudio.Debugger.Metadata;

using System.Resources;
using System.Globalization;

namespace Microsoft.VisualStudio.VIL.DebuggerHost {
  [DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  internal class DebuggerHostResources {

    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal DebuggerHostResources() { }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
      get
      {
        // The manager is created on first use and reused afterwards; the name given is the
        // resource set's base name within this assembly.
        if ((resourceMan == null))
        {
          ResourceManager temp = new ResourceManager("Microsoft.VisualStudio.VIL.DebuggerHost.DebuggerHostResources", Microsoft.VisualStudio.Debugger.Metadata.TypeExtensions.GetTypeInfo(typeof(DebuggerHostResources)).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
      get
      {
        // A null culture, the default, makes lookups use the current UI culture.
        return resourceCulture;
      }
      set
      {
        resourceCulture = value;
      }
    }

    internal static string AssemblyResolutionFailureFormat
    {
      get
      {
        // ResourceManager.GetString returns null when the key is missing from the resource set.
        return ResourceManager.GetString("AssemblyResolutionFailureFormat", resourceCulture);
      }
    }

    internal static string AssemblyResolutionFailureWithNonHeapMinidumpFormat
    {
      get
      {
        return ResourceManager.GetString("AssemblyResolutionFailureWithNonHeapMinidumpFormat", resourceCulture);
      }
    }

    internal static string WinMDAssemblyResolutionFailureFormat
    {
      get
      {
        return ResourceManager.GetString("WinMDAssemblyResolutionFailureFormat", resourceCulture);
      }
    }

    internal static string WinMDAssemblyResolutionFailureWithNonHeapMinidumpFormat
    {
      get
      {
        return ResourceManager.GetString("WinMDAssemblyResolutionFailureWithNonHeapMinidumpFormat", resourceCulture);
      }
    }
  }
}


// The interpreter uses the Engine's CorDebugInterop copies of these (see CorDebugInterop.cs).
namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug {
  using System.Runtime.InteropServices;

  /// <summary>
  /// Pack 4 caps each field's alignment at 4 bytes, so the two trailing uints follow the interface
  /// pointers with no extra padding.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack=4)]
  public struct COR_ACTIVE_FUNCTION {
    public ICorDebugAppDomain pAppDomain;
    public ICorDebugModule pModule;
    public ICorDebugFunction2 pFunction;
    public uint ilOffset;
    public uint Flags;
  }
  
  /// <summary>
  /// This struct has no StructLayout attribute, so it gets the C# default of sequential layout with
  /// default packing.
  /// </summary>
  public struct COR_ARRAY_LAYOUT {
    public COR_TYPEID componentID;
    public System.Reflection.Adds.CorElementType componentType;
    public uint firstElementOffset;
    public uint elementSize;
    public uint countOffset;
    public uint rankSize;
    public uint numRanks;
    public uint rankOffset;
  }
  
  [StructLayout(LayoutKind.Sequential, Pack=4)]
  public struct COR_DEBUG_STEP_RANGE {
    public uint startOffset;
    public uint endOffset;
  }
  
  /// <summary>
  /// fAccurate holds a native BOOL as an int, where any nonzero value means true.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack=4)]
  public struct COR_IL_MAP {
    public uint oldOffset;
    public uint newOffset;
    public int fAccurate;
  }
  
  public struct COR_TYPE_LAYOUT {
    public COR_TYPEID parentID;
    public uint objectSize;
    public uint numFields;
    public uint boxOffset;
    public System.Reflection.Adds.CorElementType type;
  }
  
  /// <summary>
  /// Every value other than CHAIN_NONE is a distinct power of two.
  /// </summary>
  public enum CorDebugChainReason {
    
    CHAIN_CLASS_INIT = 1,
    
    CHAIN_CONTEXT_POLICY = 8,
    
    CHAIN_CONTEXT_SWITCH = 1024,
    
    CHAIN_DEBUGGER_EVAL = 512,
    
    CHAIN_ENTER_MANAGED = 128,
    
    CHAIN_ENTER_UNMANAGED = 256,
    
    CHAIN_EXCEPTION_FILTER = 2,
    
    CHAIN_FUNC_EVAL = 2048,
    
    CHAIN_INTERCEPTION = 16,
    
    CHAIN_NONE = 0,
    
    CHAIN_PROCESS_START = 32,
    
    CHAIN_SECURITY = 4,
    
    CHAIN_THREAD_START = 64,
  }
  
  public enum CorDebugCreateProcessFlags {
    
    DEBUG_NO_SPECIAL_OPTIONS = 0,
  }
  
  public struct CorDebugEHClause {
    
    public CorExceptionFlag Flags;
    
    public uint TryOffset;
    
    public uint TryLength;
    
    public uint HandlerOffset;
    
    public uint HandlerLength;
    
    public uint ClassToken;
    
    public uint FilterOffset;
  }
  
  public enum CorDebugExceptionCallbackType {
    
    DEBUG_EXCEPTION_CATCH_HANDLER_FOUND = 3,
    
    DEBUG_EXCEPTION_FIRST_CHANCE = 1,
    
    DEBUG_EXCEPTION_UNHANDLED = 4,
    
    DEBUG_EXCEPTION_USER_FIRST_CHANCE = 2,
  }
  
  public enum CorDebugExceptionUnwindCallbackType {
    
    DEBUG_EXCEPTION_INTERCEPTED = 2,
    
    DEBUG_EXCEPTION_UNWIND_BEGIN = 1,
  }
  
  public enum CorDebugHandleType {
    
    HANDLE_STRONG = 1,
    
    HANDLE_WEAK_TRACK_RESURRECTION = 2,
  }
  
  /// <summary>
  /// These negative values stand in place of an IL offset, which is never negative, to mark no
  /// mapping, prolog or epilog.
  /// </summary>
  public enum CorDebugIlToNativeMappingTypes {
    
    NO_MAPPING = -1,
    
    PROLOG = -2,
    
    EPILOG = -3,
  }
  
  [System.FlagsAttribute()]
  public enum CorDebugIntercept {
    
    INTERCEPT_NONE = 0,
    
    /// <summary>
    /// INTERCEPT_ALL sets all of the low 16 bits, so it includes each single-bit value below.
    /// </summary>
    INTERCEPT_ALL = 65535,
    
    INTERCEPT_CLASS_INIT = 1,
    
    INTERCEPT_EXCEPTION_FILTER = 2,
    
    INTERCEPT_SECURITY = 4,
    
    INTERCEPT_CONTEXT_POLICY = 8,
    
    INTERCEPT_INTERCEPTION = 16,
  }
  
  public enum CorDebugInternalFrameType {
    
    STUBFRAME_NONE = 0,
    
    STUBFRAME_M2U = 1,
    
    STUBFRAME_U2M = 2,
    
    STUBFRAME_APPDOMAIN_TRANSITION = 3,
    
    STUBFRAME_LIGHTWEIGHT_FUNCTION = 4,
    
    STUBFRAME_FUNC_EVAL = 5,
    
    STUBFRAME_INTERNALCALL = 6,
  }
  
  /// <summary>
  /// The values are distinct powers of two, so a mapping result can be tested with a mask.
  /// </summary>
  public enum CorDebugMappingResult {
    
    MAPPING_APPROXIMATE = 32,
    
    MAPPING_EPILOG = 2,
    
    MAPPING_EXACT = 16,
    
    MAPPING_NO_INFO = 4,
    
    MAPPING_PROLOG = 1,
    
    MAPPING_UNMAPPED_ADDRESS = 8,
  }
}
