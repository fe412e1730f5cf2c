/*
 * The ICorDebug COM interfaces, structures and enums the interpreter's debugger host talks to are
 * the ones Microsoft.VisualStudio.Debugger.Engine publishes in Microsoft.VisualStudio.CorDebugInterop.
 * They are named here one by one (not by importing the namespace) because that namespace also
 * holds a CorElementType, while the interpreter means System.Reflection.Adds.CorElementType.
 */
global using COR_ACTIVE_FUNCTION = Microsoft.VisualStudio.CorDebugInterop.COR_ACTIVE_FUNCTION;
global using COR_ARRAY_LAYOUT = Microsoft.VisualStudio.CorDebugInterop.COR_ARRAY_LAYOUT;
global using COR_DEBUG_IL_TO_NATIVE_MAP = Microsoft.VisualStudio.CorDebugInterop.COR_DEBUG_IL_TO_NATIVE_MAP;
global using COR_DEBUG_STEP_RANGE = Microsoft.VisualStudio.CorDebugInterop.COR_DEBUG_STEP_RANGE;
global using COR_IL_MAP = Microsoft.VisualStudio.CorDebugInterop.COR_IL_MAP;
global using COR_TYPEID = Microsoft.VisualStudio.CorDebugInterop.COR_TYPEID;
global using COR_TYPE_LAYOUT = Microsoft.VisualStudio.CorDebugInterop.COR_TYPE_LAYOUT;
global using CorDebugChainReason = Microsoft.VisualStudio.CorDebugInterop.CorDebugChainReason;
global using CorDebugCreateProcessFlags = Microsoft.VisualStudio.CorDebugInterop.CorDebugCreateProcessFlags;
global using CorDebugEHClause = Microsoft.VisualStudio.CorDebugInterop.CorDebugEHClause;
global using CorDebugExceptionCallbackType = Microsoft.VisualStudio.CorDebugInterop.CorDebugExceptionCallbackType;
global using CorExceptionFlag = Microsoft.VisualStudio.CorDebugInterop.CorExceptionFlag;
global using CorDebugExceptionObjectStackFrame = Microsoft.VisualStudio.CorDebugInterop.CorDebugExceptionObjectStackFrame;
global using CorDebugExceptionUnwindCallbackType = Microsoft.VisualStudio.CorDebugInterop.CorDebugExceptionUnwindCallbackType;
global using CorDebugHandleType = Microsoft.VisualStudio.CorDebugInterop.CorDebugHandleType;
global using CorDebugIlToNativeMappingTypes = Microsoft.VisualStudio.CorDebugInterop.CorDebugIlToNativeMappingTypes;
global using CorDebugIntercept = Microsoft.VisualStudio.CorDebugInterop.CorDebugIntercept;
global using CorDebugInternalFrameType = Microsoft.VisualStudio.CorDebugInterop.CorDebugInternalFrameType;
global using CorDebugMappingResult = Microsoft.VisualStudio.CorDebugInterop.CorDebugMappingResult;
global using ICorDebugAppDomain = Microsoft.VisualStudio.CorDebugInterop.ICorDebugAppDomain;
global using ICorDebugAppDomain2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugAppDomain2;
global using ICorDebugAppDomainEnum = Microsoft.VisualStudio.CorDebugInterop.ICorDebugAppDomainEnum;
global using ICorDebugArrayValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugArrayValue;
global using ICorDebugAssembly = Microsoft.VisualStudio.CorDebugInterop.ICorDebugAssembly;
global using ICorDebugBoxValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugBoxValue;
global using ICorDebugChain = Microsoft.VisualStudio.CorDebugInterop.ICorDebugChain;
global using ICorDebugClass = Microsoft.VisualStudio.CorDebugInterop.ICorDebugClass;
global using ICorDebugClass2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugClass2;
global using ICorDebugCode = Microsoft.VisualStudio.CorDebugInterop.ICorDebugCode;
global using ICorDebugComObjectValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugComObjectValue;
global using ICorDebugEval = Microsoft.VisualStudio.CorDebugInterop.ICorDebugEval;
global using ICorDebugEval2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugEval2;
global using ICorDebugExceptionObjectCallStackEnum = Microsoft.VisualStudio.CorDebugInterop.ICorDebugExceptionObjectCallStackEnum;
global using ICorDebugExceptionObjectValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugExceptionObjectValue;
global using ICorDebugFrame = Microsoft.VisualStudio.CorDebugInterop.ICorDebugFrame;
global using ICorDebugFunction = Microsoft.VisualStudio.CorDebugInterop.ICorDebugFunction;
global using ICorDebugFunction2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugFunction2;
global using ICorDebugGenericValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugGenericValue;
global using ICorDebugHandleValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugHandleValue;
global using ICorDebugHeapValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugHeapValue;
global using ICorDebugHeapValue2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugHeapValue2;
global using ICorDebugILCode = Microsoft.VisualStudio.CorDebugInterop.ICorDebugILCode;
global using ICorDebugILFrame = Microsoft.VisualStudio.CorDebugInterop.ICorDebugILFrame;
global using ICorDebugILFrame2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugILFrame2;
global using ICorDebugModule = Microsoft.VisualStudio.CorDebugInterop.ICorDebugModule;
global using ICorDebugModuleEnum = Microsoft.VisualStudio.CorDebugInterop.ICorDebugModuleEnum;
global using ICorDebugNativeFrame = Microsoft.VisualStudio.CorDebugInterop.ICorDebugNativeFrame;
global using ICorDebugObjectValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugObjectValue;
global using ICorDebugProcess = Microsoft.VisualStudio.CorDebugInterop.ICorDebugProcess;
global using ICorDebugProcess5 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugProcess5;
global using ICorDebugReferenceValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugReferenceValue;
global using ICorDebugStringValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugStringValue;
global using ICorDebugThread = Microsoft.VisualStudio.CorDebugInterop.ICorDebugThread;
global using ICorDebugThreadEnum = Microsoft.VisualStudio.CorDebugInterop.ICorDebugThreadEnum;
global using ICorDebugType = Microsoft.VisualStudio.CorDebugInterop.ICorDebugType;
global using ICorDebugType2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugType2;
global using COR_FIELD = Microsoft.VisualStudio.CorDebugInterop.COR_FIELD;
global using ICorDebugTypeEnum = Microsoft.VisualStudio.CorDebugInterop.ICorDebugTypeEnum;
global using ICorDebugValue = Microsoft.VisualStudio.CorDebugInterop.ICorDebugValue;
global using ICorDebugValue2 = Microsoft.VisualStudio.CorDebugInterop.ICorDebugValue2;
