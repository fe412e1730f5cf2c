/*
 * Stands in for a System.Xml.Linq.XName as a local name plus an XNamespaceSlot, and answers its
 * property, equality, hash and ToString calls by method name without running the real code.
 * TryGetAsXNameSlot turns either an existing XNameSlot, or any slot whose type is XName, into this
 * form by reading the object's private localName and ns fields. XNamesEqual compares two slots
 * through that conversion, and any other method throws as not hooked.
 */
using System;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class XNameSlot : HookedObjectSlot
    {
        private XNamespaceSlot m_ns;
        private string m_localName;

        public XNameSlot(IHost host, Type type, XNamespaceSlot ns, string localName)
            : base(host, type)
        {
            m_ns = ns;
            m_localName = localName;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;

            // Dispatch is by name only, so static and instance members with the same name take the
            // same path.
            switch (method.Name)
            {
                case "get_LocalName":
                    return Utility.GetSlotForString(this.Host.SlotFactory, m_localName);
                case "get_Namespace":
                    return m_ns;
                case "get_NamespaceName":
                    return Utility.GetSlotForString(this.Host.SlotFactory, m_ns.NamespaceName);
                case "Equals":
                    return Utility.GetSlotForBool(this.Host.SlotFactory, XNamesEqual(this.Host, callArguments.This, callArguments.Args[0]));
                case "GetHashCode":
                    // The hash combines both parts with XOR, using the host's string hash codes.
                    return Utility.GetSlotForInteger(this.Host.SlotFactory, this.m_localName.GetHashCode() ^ this.m_ns.NamespaceName.GetHashCode());
                case "ToString":
                    {
                        // An empty namespace prints only the local name; otherwise namespace urn:a
                        // with local name b gives {urn:a}b.
                        String val = (m_ns.NamespaceName.Length == 0) ? m_localName : "{" + m_ns.NamespaceName + "}" + m_localName;
                        return Utility.GetSlotForString(this.Host.SlotFactory, val);
                    }
                default:
                    return this.ThrowMethodNotHooked(method);
            }
        }

        internal static XNameSlot TryGetAsXNameSlot(IHost host, Slot slot)
        {
            XNameSlot xnameSlot = slot as XNameSlot;
            if (xnameSlot != null)
            {
                return xnameSlot;
            }

            Type xname = slot.GetTypeX();
            // A real XName object is recognised by an exact, case-sensitive full name, and a new
            // XNameSlot is built on each call without caching.
            if (String.Equals(xname.FullName, "System.Xml.Linq.XName", StringComparison.Ordinal))
            {
                FieldInfo localNameField = xname.GetField("localName", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                FieldInfo nsField = xname.GetField("ns", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);

                if (localNameField != null && nsField != null)
                {
                    Slot localName = slot.GetField(localNameField);
                    // A namespace value that cannot be read as an XNamespace throws here instead
                    // of returning null.
                    XNamespaceSlot ns = XNamespaceSlot.AsXNamespaceSlot(host, slot.GetField(nsField));
                    return new XNameSlot(host, xname, ns, SlotDecoder.GetAsString(localName));
                }
            }

            return null;         
        }

        internal static bool XNamesEqual(IHost host, Slot slot1, Slot slot2)
        {
            // if both are null they are equal
            if (slot1.IsNull() && slot2.IsNull())
            {
                return true;
            }

            // If one is null and the other isn't, they can't be equal.
            XNameSlot name1 = TryGetAsXNameSlot(host, slot1);
            if (name1 == null)
            {
                return false;
            }

            XNameSlot name2 = TryGetAsXNameSlot(host, slot2);
            if (name2 == null)
            {
                return false;
            }

            // Two names are equal when their local names match ordinally and their namespaces
            // compare equal under XNamespaceEquals.
            return String.Equals(name1.m_localName, name2.m_localName, StringComparison.Ordinal)
                && XNamespaceSlot.XNamespaceEquals(host, name1.m_ns, name2.m_ns);
        }
    }
}
