/*
 * Keeps a list of objects and, on dispose, releases each one that MarshalUtils reports as a COM
 * object, skipping nulls and non-COM entries.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;

sealed class ComDisposer : IDisposable  {
    private System.Collections.Generic.List<object> objectList = new System.Collections.Generic.List<object>();
    public ComDisposer () {}

    public void Add(object o) {
        objectList.Add (o);
    }
    void IDisposable.Dispose() {
        foreach (object o in objectList) {
            Release (o);

        }
        // The class has no finalizer to suppress, so this call changes nothing here.
        GC.SuppressFinalize(this);
    }
    public static void Release (object obj)
    {
        if (obj != null && MarshalUtils.XPlatIsComObject (obj)) {
            MarshalUtils.XPlatReleaseComObject (obj);
        }
    }
}
