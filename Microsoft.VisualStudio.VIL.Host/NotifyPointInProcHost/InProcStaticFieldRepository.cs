/*
 * Reads static fields of interpreted types straight from the live process through reflection, with
 * one instance per thread as handed out by InProcHost. EnsureStaticCtorRun is empty, so static
 * constructors are not run by the interpreter here.
 */
namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost
{
    using System;
    using System.Diagnostics;
    using Ilrun;
    using Microsoft.VisualStudio.Debugger.Metadata;

    internal class InProcStaticFieldRepository : StaticFieldRepository
    {
        public InProcStaticFieldRepository()
        {
        }

        public override void EnsureStaticCtorRun(Microsoft.VisualStudio.Debugger.Metadata.Type type, bool fAccessingStaticField, VirtualMachine vm)
        {
        }

        protected override Slot ReadStaticFieldHelper(FieldInfo field, VirtualMachine virtualMachine)
        {
            var assembly = field.DeclaringType.Module;

            // If not exist, try external types
            System.Type declaringType = System.Type.GetType(field.DeclaringType.AssemblyQualifiedName, true);
            // Matches static fields of any visibility by name on the real declaring type.
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            var fi = declaringType.GetField(field.Name, flags);

            // A null target works because the field is static.
            var objVal = fi.GetValue(null);

            // Wraps the value with the field's interpreted type using the owning host's Factory,
            // so InProcHost must be set first.
            return InProcHost.Factory.GetSlotForObject(objVal, field.FieldType);
        }

        internal InProcHost InProcHost { get; set; }
    }
}
