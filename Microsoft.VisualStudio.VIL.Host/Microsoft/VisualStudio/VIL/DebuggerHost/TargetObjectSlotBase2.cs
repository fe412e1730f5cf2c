/*
 * Base slot for any value that ICorDebug represents in the target, holding the ICorValue and the
 * type read from it once at construction. Its host comes from the value's application domain, and
 * its global context comes from that host. It supplies a virtual address from the value's signed
 * address and a default hash code obtained by a real function evaluation and then cached.
 * Value-type copies decode primitives, enums and pointers into local slots before falling back to
 * the base copy.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Reflection.Adds;
using System.Resources;
using System.Runtime.InteropServices;
using Ilrun;

using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
using MemberInfo = Microsoft.VisualStudio.Debugger.Metadata.MemberInfo;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
using ParameterInfo = Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo;
using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost {
  /// <summary>
  /// This class represents all slots having underneath CorValue representation. In
  /// other words, all debuggee managed objects (managed refs, boxes, value types,
  /// primitives, exceptions, delegates). This class does not represent proxy objects.
  /// </summary>
  internal class
  TargetObjectSlotBase2 : DefaultSlot, ICorValueSlot {
    /// <summary>
    /// The actual COM interface pointer to the Belfry ICorDebug value.
    /// </summary>
    private readonly ICorValue m_value;

    /// <summary>
    /// System.Type corresponding to this value, cached off.
    /// </summary>
    private readonly Type m_type;

    /// <summary>
    /// Cached hash code of the target object.
    /// </summary>
    private bool m_hasCachedHashCode;
    /// <summary>
    /// This is valid only when m_hasCachedHashCode is true; the separate flag is needed because
    /// zero is a legitimate hash code.
    /// </summary>
    private int m_cachedHashCode;

    /// <summary>
    /// Gets the global context for this slot.
    /// </summary>
    protected GlobalContext GlobalContext { get { return ((DebuggerHost)Host).GlobalContext; } }

    /// <summary>
    /// Create a TargetObjectSlotBase on top of an ICorValue.
    /// </summary>
    /// <param name="value">ICorValue represented by this Slot.</param>
    internal TargetObjectSlotBase2(ICorValue value)
        : base(GetIHost(value)) {
      m_value = value;
      // The type is read once here and returned by GetTypeX, which is sealed, so subclasses always
      // report this type.
      m_type = CorValue.LmrType;
    }

    /// <summary>
    /// Get the IHost given a corvalue
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static Ilrun.IHost GetIHost(ICorValue value) {
      return Plumbing.GetIHost(value.AppDomain);
    }

    /// <summary>
    /// Target objects have no child slots.
    /// </summary>
    internal override ICollection<Slot> ChildSlots {
      // Each call returns a new empty array.
      get { return new Slot[0]; }
    }

    /// <summary>
    /// Validates the slot before marshalling.
    /// </summary>
    protected override void AssertValidImpl() {
    }

    /// <summary>
    /// Overrides GetType from Object so that it no longer shadows.
    /// </summary>
    /// <returns></returns>
    public sealed override Type
    GetTypeX() {
      return m_type;
    }

    /// <summary>
    /// Gets the virtual address for the slot. Do not call this if this slot does not have a virtual
    /// address.
    /// </summary>
    /// <returns>The virtual address</returns>
    public override VirtualAddress GetVirtualAddress() {
      // The address is the CorValue's address taken as a signed value, with no memory-space object
      // attached.
      return new VirtualAddress(null, ICorValueUtility.SignedAddress(CorValue));
    }

    /// <summary>
    /// Get the default implementation of hash code for this object.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetDefaultHashCode() {
      if (m_hasCachedHashCode) {
        return m_cachedHashCode;
      }

      var globalContext = GlobalContext;

      var resolver = globalContext.GetLocalContext().Resolver;

      // Only when real function evaluation is allowed is Object.GetHashCode invoked in the
      // debuggee, with this slot in the argument array. The first four bytes of the returned value
      // become the hash.
      if (globalContext.ShouldDoRealFuncEval()) {
        // find the Object class GetHashCode from the type universe
        Type objectType = resolver.GetKnownType(KnownType.System_Object);
        if (objectType != null) {
          MethodInfo mi = objectType.GetMethod("GetHashCode");
          if (mi != null) {
            // do func eval
            CallArgs args = new CallArgs((Slot)null, new Slot[] { this });
            byte[] data = RealFuncEval.DoRealFuncEval(mi, args).CastToGenericValue().GetValueAsByteArray();

            m_cachedHashCode = BitConverter.ToInt32(data, 0);
            m_hasCachedHashCode = true;

            return m_cachedHashCode;
          }
        }
      }

      // Every path that didn't evaluate ends here: no real func eval, or Object or GetHashCode not
      // found. Nothing is cached, so a later call tries again.
      throw new DefaultHashCodeOfTargetObjectNotSupportedException(resolver);
    }

    /// <summary>
    /// Returns the string representation.
    /// </summary>
    public override string ToString() {
      return "Target: " + m_type;
    }

    /// <summary>
    ///  Gets the value on which this slot is based.
    /// </summary>
    public ICorValue CorValue {
      get { return m_value; }
    }

    /// <summary>
    /// See documentation in the base class.
    /// </summary>
    public override Slot
    MakeValueTypeCopy() {
      // A box is returned as itself.
      if (IsBox) {
        // Make it a real box even if the corvalue is a normal object.
        return this;
      }

      Type type = GetTypeX();
      // Primitives, enums and pointers are decoded from the target into local slots. An enum keeps
      // its type around the primitive underlying value, and a pointer keeps its type and address.
      if (type.IsPrimitive) {
        PrimitiveValue value = SlotDecoder.GetAsPrimitive(this);

        return Utility.GetSlotForPrimitive(SlotFactory, value);
      }
      if (type.IsEnum) {
        PrimitiveValue value = SlotDecoder.GetAsPrimitive(this);
        Slot underlyingValueSlot = Utility.GetSlotForPrimitive(SlotFactory, value);
        return Utility.GetSlotForEnum(SlotFactory, type, underlyingValueSlot);
      }
      if (type.IsPointer) {
        ulong value = (ulong)SlotDecoder.GetAsPointer(this);
        return SlotFactory.CreatePointerSlotFromAddress(type, value);
      }

      // do the default implementation which builds a local copy of the object if the object
      // is located on the target
      return base.MakeValueTypeCopy();
    }
  }
}
