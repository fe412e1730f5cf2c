/*
 * Wraps a managed object in the debuggee as an interpreter slot. Field reads and writes go through
 * GetFieldAddress, which turns an ICorDebug field value into an address slot that LoadIndirect or
 * StoreIndirect then uses; a transparent proxy and a field added by Edit and Continue take
 * separate paths. Reflection objects in the target (types, assemblies, modules, methods) are
 * decoded once through ReflectionDecoder and kept in one shared cache field, and each worker casts
 * whatever is cached to its own return type, so one slot serves one kind of reflection object.
 * Exception stack traces are kept per object address in the memory manager's ObjectData, filled by
 * an explicit set or, the first time CapturedStackTrace is read, from ICorDebug.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Adds;
using System.Resources;
using System.Runtime.InteropServices;
using Ilrun;

using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using BindingFlags = Microsoft.VisualStudio.Debugger.Metadata.BindingFlags;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
using MemberInfo = Microsoft.VisualStudio.Debugger.Metadata.MemberInfo;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
using Module = Microsoft.VisualStudio.Debugger.Metadata.Module;
using ParameterInfo = Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo;
using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost {
  /// <summary>
  /// Represents a managed object running in the target process.
  /// </summary>
  internal class
  TargetObjectSlot2 : TargetObjectSlotBase2 {
    /// <summary>
    /// HRESULT returned when reading a field that was added by Edit and Continue.
    /// </summary>
    private const int EncAddedFieldHResult = unchecked((int)0x80131542);

    /// <summary>
    /// Cache the reflection object (if available).
    /// </summary>
    private object m_cachedReflectionObject;
    /// <summary>
    /// Helper property to get the local context.
    /// </summary>
    private LocalContext LocalContext { get { return Plumbing.GetGlobalContext(this).GetLocalContext(); } }

    /// <summary>
    /// Private constructor for a Slot, so that we can control
    /// access to this type.
    /// </summary>
    /// <param name="value">Valid managed object value.</param>
    internal TargetObjectSlot2(ICorValue value) : base(value) { }

    /// <summary>
    /// true iff the underlying object is a COM Object
    /// </summary>
    public override bool IsComObject {
      get {
        // A cast result that is not a CorObjectValue, or is null, is reported as not a COM object
        // rather than failing. Casting to object makes the null test a plain reference check that
        // skips any overloaded equality.
        var underlying = CorValue.CastToObjectValue() as CorObjectValue;
        if ((object)underlying == null) {
          return false;
        }
        else {
          return underlying.IsComObject;
        }
      }
    }

    /// <summary>
    /// Returns the value of the managed object as an array of bytes.
    /// </summary>
    /// <param name="buffer"/>
    /// <param name="bufferOffset"/>
    /// <param name="slotOffset"/>
    /// <param name="length"/>
    [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ICorGenericValue")]
    [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "CorValue")]
    public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length) {
      // Only values that QI to ICorGenericValue are read as raw bytes. The copy reads target
      // memory at the value's virtual address, starting slotOffset bytes in, and writes length
      // bytes into buffer at bufferOffset.
      if (CorValue.CastToGenericValue() == null) {
        throw new InterpreterExecutionException("Unable to get bytes from CorValue which doesn't QI to ICorGenericValue");
      }
      GlobalContext.MemoryManager.GetVirtualAddressForCorValue(CorValue).ReadMemory((long)slotOffset, buffer, bufferOffset, length);
    }

    /// <summary>
    /// Load a managed field object in a target class instance.
    /// </summary>
    /// <param name="field">FieldInfo of the field to load.</param>
    /// <returns>Valid slot for the object.</returns>
    public override Slot
    GetField(FieldInfo field) {
      // On a transparent proxy, only fields that a proxy type declares can be read. Any other
      // field belongs to the real object behind the proxy, which this slot cannot decode.
      if (Host.IsTransparentProxy(GetTypeX()) && !Host.IsTransparentProxy(field.DeclaringType)) {
        throw new UnableToDecodeTransparentProxyException();
      }
      // The host answers exception stack trace fields first. A non-null result skips the target
      // read entirely; otherwise the field is read through its address slot.
      Slot result = ((DefaultHost)Host).SpecialCaseReadOfExceptionStackTraceField(field);
      if (result != null) {
        return result;
      }
      result = GetFieldAddress(field).LoadIndirect();
      return result;
    }

    /// <summary>
    /// Write a managed field object in a target class instance.
    /// </summary>
    /// <param name="value">Value to store.</param>
    /// <param name="field">FieldInfo of the field to store.</param>
    public override void
    SetField(Slot value, FieldInfo field) {
      // This is the same proxy check as in GetField, so a write can only reach fields that the
      // proxy type declares.
      if (Host.IsTransparentProxy(GetTypeX()) && !Host.IsTransparentProxy(field.DeclaringType)) {
        throw new UnableToDecodeTransparentProxyException();
      }
      GetFieldAddress(field).StoreIndirect(value);
    }

    /// <summary>
    /// Load the address of a managed field in an object.
    /// NOTE: This will not run static constructors
    /// when the field is static.
    /// </summary>
    /// <param name="field">FieldInfo of the field.</param>
    /// <returns>Address slot.</returns>
    public override Slot
    GetFieldAddress(FieldInfo field) {
      // The CorValue passed in is a primitive value so we simply
      // return it back since our slot model can deal with it.
      ICorValue corValue;
      // For a primitive target value, the value itself is the only field storage. A
      // primitive-typed field maps straight to the value, and a non-primitive field (the IntPtr
      // case) is wrapped so that it reports the field's type over the same value.
      if (GetTypeX().IsPrimitive) {
        if (field.FieldType.IsPrimitive) {
          corValue = CorValue;
        }
        else {
          // This is a special case for the IntPtr implementation.
          corValue = new IntPtrFieldValue(CorValue, field.FieldType);
        }
      }
      else {
        // At this point we know the target value is not primitive.
        // Get the addresses of reference and value types.
        ICorObjectValue
          objectValue = CorValue.CastToObjectValue();
        if (objectValue == null) {
          // Should never hit.
          throw new AssertedInterpreterExecutionException(
              "Why are we trying to get a field from a value that is not an object?");
        }
        // The Try form returns the HRESULT instead of throwing. That lets the Edit and Continue
        // added-field code be routed to a slot that can reach such a field, while any other
        // failure becomes a field access exception built from the local context.
        HResult hr = objectValue.TryGetFieldValue(field, out corValue);
        if ((int)hr == EncAddedFieldHResult) {
          return new EncAddedFieldAddressSlot(field, Host);
        }
        if (hr != HResult.S_OK) {
          throw CorValueUtility.GetFieldAccessException(LocalContext, hr);
        }
      }

      // Both branches meet here. The value must still be usable, and it is then wrapped as an
      // address slot so callers can load or store through it.
      corValue.AssertNotNeutered();
      return new TargetAddressSlot(corValue);
    }

    /// <summary>
    /// Get the layout information of the managed object.
    /// </summary>
    /// <returns>Managed Layout information.</returns>
    public override IObjectLayout
    GetObjectLayout() {
      return new CorValueObjectLayout(CorValue);
    }

    /// <summary>
    /// Get the method of a target delegate.
    /// </summary>
    /// <returns>MethodInfo the delegate.</returns>
    public override MethodBase
    GetMethodOfDelegate() {
      // Delegate methods are not decoded for this slot; the exception carries the object's runtime
      // type.
      throw new
          TargetReflectionObjectException(GetTypeX());
    }

    /// <summary>
    /// Get the object of a delegate.
    /// </summary>
    /// <returns>Slot containing the donor object of the delegate.</returns>
    public override Slot
    GetTargetObjectOfDelegate() {
      // The target object is obtained by calling the System.Delegate.Target getter in the debuggee
      // through the interpreter's VM, with this slot as the instance and no hooks, rather than by
      // reading fields.
      Type delegateType = LocalContext.Resolver.GetKnownType(KnownType.System_Delegate);
      MethodInfo getter = delegateType.GetProperty("Target").GetGetMethod();
      return LocalContext.VM.ExecuteMethodNoHooks(getter, new CallArgs(this));
    }

    /// <summary>
    /// Actual implementation of GetType.
    /// This is the default implementation for all target objects and returns the type
    /// of the object from the CorValue. It is overriden by TargetReflection object slots
    /// to return cached type.
    /// </summary>
    /// <returns></returns>
    public override Type
    GetTypeWorker() {
      // The first call decodes the CorValue as a Type and caches it, and later calls return the
      // cache. The same field also backs the assembly, module and method workers, and it is cast
      // to Type here.
      if (m_cachedReflectionObject != null) {
        return (Type)m_cachedReflectionObject;
      }

      m_cachedReflectionObject =
          ReflectionDecoder.DecodeType(GlobalContext, CorValue);
      return (Type)m_cachedReflectionObject;
    }

    /// <summary>
    /// Gets the Assembly of a target System.Reflection.Assembly object
    /// </summary>
    /// <returns>System.Reflection.Assembly</returns>
    public override Assembly
    GetAssemblyWorker() {
      if (m_cachedReflectionObject != null) {
        return (Assembly)m_cachedReflectionObject;
      }

      // This uses the same cache as GetTypeWorker; the decoded Assembly is stored before it is
      // returned.
      var asm = ReflectionDecoder.DecodeAssembly(GlobalContext, CorValue);
      m_cachedReflectionObject = asm;

      return asm;
    }

    /// <summary>
    /// Get the module
    /// </summary>
    /// <returns>System.Reflection.Module</returns>
    public override Module
    GetModuleWorker() {
      if (m_cachedReflectionObject != null) {
        return (Module)m_cachedReflectionObject;
      }

      // The module is decoded once and stored in the shared cache, then cast back to Module.
      m_cachedReflectionObject =
          ReflectionDecoder.DecodeModule(GlobalContext, CorValue);
      return (Module)m_cachedReflectionObject;
    }

    /// <summary>
    /// Gets the FieldInfo of a valid managed object.
    /// </summary>
    /// <returns>System.Reflection.FieldInfo</returns>
    public override FieldInfo
    GetFieldWorker() {
      // Fields, properties and parameters are never decoded for this slot; asking for one throws
      // with the object's runtime type.
      throw new
          TargetReflectionObjectException(GetTypeX());
    }

    /// <summary>
    /// Gets the MethodInfo from a valid managed object.
    /// </summary>
    /// <returns>System.Reflection.MethodInfo</returns>
    public override MethodBase
    GetMethodWorker() {
      if (m_cachedReflectionObject != null) {
        return (MethodBase)m_cachedReflectionObject;
      }

      // The method is decoded once and stored in the shared cache, then cast back to MethodBase.
      m_cachedReflectionObject =
          ReflectionDecoder.DecodeMethod(GlobalContext, CorValue);
      return (MethodBase)m_cachedReflectionObject;
    }

    /// <summary>
    /// Get the PropertyInfo of a valid managed object
    /// </summary>
    /// <returns>System.Reflection.PropertyInfo</returns>
    public override PropertyInfo
    GetPropertyWorker() {
      throw new
          TargetReflectionObjectException(GetTypeX());
    }

    /// <summary>
    /// Get the ParameterInfo of a valid managed object
    /// </summary>
    /// <returns>System.Reflection.ParameterInfo</returns>
    public override ParameterInfo
    GetParameterWorker() {
      throw new
          TargetReflectionObjectException(GetTypeX());
    }

    /// <summary>
    /// Gets/Sets any saved stack trace for this exception
    /// </summary>
    private ExceptionStackTrace SavedStackTrace
    {
      // The saved trace is side data held in the memory manager's record for this object's
      // address, not in the target object; no record means no trace.
      get
      {
        // virtual address 0 is ok here since all objects are heap allocated
        ObjectData objectData = GlobalContext.MemoryManager.GetVirtualAddressForCorValue(CorValue).ObjectData;

        if (objectData == null) {
          return null;
        }
        else {
          return objectData.ExceptionStackTrace;
        }
      }
      set
      {
        // The setter creates the per-address ObjectData on first use, so later reads through the
        // same address find it.
        IVirtualAddress address = GlobalContext.MemoryManager.GetVirtualAddressForCorValue(CorValue);
        ObjectData objectData = address.ObjectData;
        if (objectData == null) {
          objectData = new ObjectData();
          address.ObjectData = objectData;
        }
        objectData.ExceptionStackTrace = value;
      }
    }

    /// <summary>
    /// Override CapturedStackTrace in order to figure out the actual stored value in the exception class
    /// </summary>
    internal override ExceptionStackTrace CapturedStackTrace
    {
      get
      {
        // A trace already saved, by the setter or by an earlier read, wins over ICorDebug, so a
        // trace written by the interpreter is not replaced by the runtime's.
        ExceptionStackTrace result = SavedStackTrace;
        if (result != null) {
          return result;
        }

        try
        {
          result = GetStackTraceFromICorDebug();
        }
        catch (COMException e)
        {
          // COM failures from ICorDebug are reported as CorDebugFailureException carrying the same
          // HRESULT.
          throw new CorDebugFailureException((HResult)Microsoft.VisualStudio.Debugger.Metadata.COMExceptionExtensions.GetErrorCode(e));
        }

        // Only a non-null trace is cached, so an exception without a trace is asked of ICorDebug
        // again on each read.
        if (result != null) {
          SavedStackTrace = result;
        }
        return result;
      }
      set
      {
        // Setting writes null into the target's _stackTraceString and _remoteStackTraceString
        // fields, so the saved trace is the only one left for this exception.
        Type systemException = TypeUniverse.GetKnownType(KnownType.System_Exception);
        const BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Instance;
        var stackTraceString = systemException.GetField("_stackTraceString", bindingFlags);
        var remoteStackTraceString = systemException.GetField("_remoteStackTraceString", bindingFlags);

        // We always save the exception stack trace, regardless of whether we stored it in the
        // CLR exception or not.

        // these fields are now useless as we use the saved stack trace instead
        Slot valueToWrite = Utility.GetSlotForNull(LocalContext.VM.SlotFactory);
        SetField(valueToWrite, stackTraceString);
        SetField(valueToWrite, remoteStackTraceString);

        SavedStackTrace = value;
      }
    }
    /// <summary>
    /// A metadata token keeps its table in the top byte and the row id in the low 24 bits. For
    /// example, 0x06000012 has row id 0x12, and a row id of 0 names no method.
    /// </summary>
    private static int RidFromToken(int token) {
      return token & 0x00ffffff;
    }

    /// <summary>
    /// Reads the stack trace of this exception from ICorDebug.
    /// </summary>
    private ExceptionStackTrace GetStackTraceFromICorDebug() {
      // At most 500 frames are requested from ICorDebug, and the count is capped at 500 again
      // below.
      CorDebugExceptionObjectStackFrame[] stackFrames = CorValue.CastToObjectValue().GetExceptionStackTrace(500);

      // No frames gives null, so the caller caches nothing.
      if (stackFrames.Length == 0) {
        return null;
      }

      int count = Math.Min(stackFrames.Length, 500);

      List<ExceptionStackFrame> result = new List<ExceptionStackFrame>(count);
      for (int i = 0; i < count; i++) {
        int methodToken = (int)stackFrames[i].methodDef;

        // Frames whose method token has a zero row id are skipped and add nothing to the result.
        if (RidFromToken(methodToken) != 0) {

          CorModule module = new CorModule(stackFrames[i].pModule, CorValue.AppDomain.Process);

          CorFunction function;
          try
          {
            // When the function can't be resolved from the token, the frame is still recorded as a
            // placeholder with no method, zero offsets and only the module's file name.
            function = module.GetFunctionFromToken(methodToken);
          }
          catch (COMException e)
          {
            HRUtility.GetHRForException(e);

            string path = module.Name;

            if (!string.IsNullOrEmpty(path)) {
              try {
                // If Path.GetFileName throws on a malformed path, the full module name is kept; an
                // empty name becomes null.
                path = Path.GetFileName(path);
              }
              catch {}
            }
            else {
              path = null;
            }
            result.Add(new ExceptionStackFrame(/* methodInfo */ null, /* offset */ 0, false, /* ip */ 0, path));

            continue;
          }

          CorCode nativeCode = function.NativeCode;
          int offset;
          // Without native code, the IL offset is unknown and recorded as -1. Otherwise the IP's
          // distance from the start of the native code is mapped back to IL: for example, IP
          // 0x1040 with code at 0x1000 gives native offset 0x40.
          if (nativeCode == null) {
            offset = -1;
          }
          else {
            ulong ipDiff = stackFrames[i].ip - nativeCode.Address;
            offset = nativeCode.GetILOffset((int)ipDiff);
          }

          var methodInfo = function.LmrMethod;
          // Frames from a module in another application domain are kept only for mscorlib methods.
          // Those are re-resolved by token and generic arguments in this domain's system assembly,
          // so the MethodInfo belongs to this domain; other cross-domain frames are dropped.
          if (module.Assembly.AppDomain.Id != CorValue.AppDomain.Id) {
            if (!Utility.IsMscorlib(methodInfo.DeclaringType)) {
              continue;
            }
            methodInfo = Plumbing.GetAssemblyResolver(CorValue).GetSystemAssembly().ManifestModule.ResolveMethod(
              methodInfo.MetadataToken,
              methodInfo.DeclaringType.GetGenericArguments(),
              methodInfo.GetGenericArguments());
          }

          result.Add(new ExceptionStackFrame(
            methodInfo,
            offset,
            stackFrames[i].isLastForeignException,
            stackFrames[i].ip,
            null));
        }
      }

      // A trace whose frames were all skipped yields null, just like an empty one.
      if (result.Count > 0) {
        return new ExceptionStackTrace(result.ToArray());
      }
      else {
        return null;
      }
    }

  }
}
