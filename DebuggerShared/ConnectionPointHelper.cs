/*
 * Looks up the COM connection point for an interface id on an object, returning null when the
 * object is not a connection point container or when the lookup throws.
 */
using System;
using Microsoft.VisualStudio.OLE.Interop;

/// <summary>
/// Connection point utility functions
/// </summary>
internal static class ConnectionPointHelper
{
    public static IConnectionPoint GetConnectionPoint(object comObj, Guid iid)
    {
        var cpc = comObj as IConnectionPointContainer;
        if (cpc == null) return null;

        try
        {
            IConnectionPoint cp;
            cpc.FindConnectionPoint(ref iid, out cp);
            return cp;
        }
        catch
        {
            return null;
        }
    }
}
