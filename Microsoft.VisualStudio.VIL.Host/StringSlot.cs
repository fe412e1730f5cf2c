/*
 * Represents a string value in the interpreter as a slot holding a host-side string, typed as the
 * type universe's built-in string type. It has no child slots and returns its own string from
 * GetStringWorker. It answers two layout fields directly: the string length field is computed from
 * the held string, and the object's type-pointer field becomes an EETypeSlot. Every other field
 * read goes through the address computed by DefaultHostUtility followed by LoadIndirect, and
 * writes always throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class StringSlot : DefaultSlot
    {
        private Type m_type;
        private readonly string m_val;

        private const string StringLengthFieldName = "m_stringLength";
        private const string EETypeFieldName = "m_pEEType";

        public StringSlot(string value, IHost host)
            : base(host)
        {
            m_val = value;
            m_type = host.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        public override string ToString()
        {
            // For the value abc this yields the text String: "abc".
            return String.Format(CultureInfo.InvariantCulture, "String: \"{0}\"", m_val);
        }

        protected internal override string GetStringWorker()
        {
            return m_val;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override Slot GetField(FieldInfo field)
        {
            //
            // Special fields which return the generic value. Add here as needed.
            //
            if (Utility.IsBuiltInType(field.DeclaringType, CorElementType.ELEMENT_TYPE_STRING)
                && field.Name.Equals(StringLengthFieldName))
            {
                // The length field is answered from the held string rather than read from memory,
                // so "abc" yields an integer slot of 3.
                return Utility.GetSlotForInteger(this.SlotFactory, m_val.Length);
            }
            else if (Utility.IsBuiltInType(field.DeclaringType, CorElementType.ELEMENT_TYPE_OBJECT)
                && field.Name.Equals(EETypeFieldName))
            {
                // A new EETypeSlot is built on each read, carrying the field's declared type and
                // this slot's string type.
                return new EETypeSlot(field.FieldType, this.GetTypeX(), this.Host);
            }
            else
            {
                // Any other field is read by computing its address in the string and loading
                // through it.
                return this.GetFieldAddress(field).LoadIndirect();
            }
        }

        public override Slot GetFieldAddress(FieldInfo field)
        {
            return DefaultHostUtility.GetFieldAddressOfString(this, field); 
        }

        public override void SetField(Slot value, FieldInfo field)
        {
            throw new InterpreterExecutionException("Interpreter does not getting fields on string objects");
        }
    }
}
