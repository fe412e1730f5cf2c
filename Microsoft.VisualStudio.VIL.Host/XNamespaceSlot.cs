/*
 * Stands in for a System.Xml.Linq.XNamespace as just its namespace name string. TryExecute answers
 * the name getter, ToString, Equals, GetHashCode and GetName by method name, and GetName builds an
 * XNameSlot that shares this slot as its namespace. The static helpers convert a slot that is
 * either already an XNamespaceSlot or a real XNamespace object into this form by reading its
 * private namespaceName field. XNamespaceEquals compares two slots ordinally by that name.
 */
using System;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class XNamespaceSlot : HookedObjectSlot
    {
        private string m_name;

        public XNamespaceSlot(IHost host, Type type, string name)
            : base(host, type)
        {
            m_name = name;
        }

        public String NamespaceName
        {
            get { return m_name; }
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;

            switch (method.Name)
            {
                case "get_NamespaceName":
                // ToString and the NamespaceName getter return the same string.
                case "ToString":
                    return Utility.GetSlotForString(Host.SlotFactory, m_name);
                case "Equals":
                    return Utility.GetSlotForBool(Host.SlotFactory, XNamespaceEquals(Host, callArguments.This, callArguments.Args[0]));
                case "GetHashCode":
                    return Utility.GetSlotForInteger(Host.SlotFactory, m_name.GetHashCode());
                case "GetName":
                    {
                        Slot localName = callArguments.Args[0];
                        // A null local name is raised as an ArgumentNullException inside the
                        // interpreted program, and no name is built.
                        if (localName.IsNull())
                        {
                            throw virtualMachine.GetBuiltInSystemException(KnownType.System_ArgumentNullException, null, null);
                        }

                        // The new name slot takes the called method's return type as its own type.
                        Type nameType = ((MethodInfo)method).ReturnType;
                        return new XNameSlot(this.Host, nameType, this, SlotDecoder.GetAsString(localName));
                    }
                default:
                    return this.ThrowMethodNotHooked(method);
            }
        }

        /// <summary>
        /// A strict form of TryGetAsXNamespaceSlot for callers that need a namespace: a slot that
        /// is neither kind throws InterpreterExecutionException instead of returning null.
        /// </summary>
        internal static XNamespaceSlot AsXNamespaceSlot(IHost host, Slot slot)
        {
            XNamespaceSlot xnamespaceSlot = TryGetAsXNamespaceSlot(host, slot);
            if (xnamespaceSlot == null)
            {
                throw new InterpreterExecutionException("Expecting an XNamespace value");
            }
            return xnamespaceSlot;
        }

        internal static XNamespaceSlot TryGetAsXNamespaceSlot(IHost host, Slot slot)
        {
            XNamespaceSlot xnamespaceSlot = slot as XNamespaceSlot;
            if (xnamespaceSlot != null)
            {
                return xnamespaceSlot;
            }
            else
            {
                Type xnamespace = slot.GetTypeX();
                // Only an exact, case-sensitive match on the runtime type's full name is accepted.
                // If the namespaceName field is not found, null is returned.
                if (String.Equals(xnamespace.FullName, "System.Xml.Linq.XNamespace", StringComparison.Ordinal))
                {
                    FieldInfo nameField = xnamespace.GetField("namespaceName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                    if (nameField != null)
                    {
                        Slot name = slot.GetField(nameField);
                        return new XNamespaceSlot(host, xnamespace, SlotDecoder.GetAsString(name));
                    }
                }
            }
            return null;
        }

        public static bool XNamespaceEquals(IHost host, Slot slot1, Slot slot2)
        {
            // if both are null they are equal
            if (slot1.IsNull() && slot2.IsNull())
            {
                return true;
            }

            // If one is null and the other isn't, they can't be equal.
            XNamespaceSlot ns1 = TryGetAsXNamespaceSlot(host, slot1);
            if (ns1 == null)
            {
                return false;
            }

            XNamespaceSlot ns2 = TryGetAsXNamespaceSlot(host, slot2);
            if (ns2 == null)
            {
                return false;
            }

            // Because the comparison is ordinal, names that differ only in case are different
            // namespaces.
            return String.Equals(ns1.m_name, ns2.m_name, StringComparison.Ordinal);
        }
    }
}
