/*
 * An object slot for value-type instances whose ToString renders as Value Type: {T}; the doubled
 * braces in the format emit literal braces around the type.
 */
using System;
using System.Globalization;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class ValueTypeSlot : ObjectSlot
    {
        public ValueTypeSlot(Type type, IHost host)
            : base(type, host)
        { }
              
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Value Type: {{{0}}}", GetTypeX());
        }
    }
}
