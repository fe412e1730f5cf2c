/*
 * Walks every frame of a fresh stack trace and reports whether any frame belongs to a type with
 * the given simple name and a method whose name contains the given text.
 */
using System.Diagnostics;
using System.Reflection;

/// <summary>
/// Stack frame utility functions. 
/// </summary>
public static class StackFrameHelper
{
    /// <summary>
    /// Determines whether a certain Type and method are present on the call stack
    /// </summary>
    /// <param name="type">Name of the Type to check for</param>
    /// <param name="method">Name of the method to check for</param>
    /// <returns>true if the corresponding method is on the call stack, false otherwise</returns>
    public static bool IsCalledByMethod(string type, string method)
    {
        var trace = new StackTrace();

        // Frame 0 is this method itself, so asking for StackFrameHelper and IsCalledByMethod
        // always returns true.
        for (int i = 0; i < trace.FrameCount; i++)
        {
            var frame = trace.GetFrame(i);
            var caller = frame.GetMethod();
            var className = caller.DeclaringType?.Name;
            // The type test is an exact match on the name without namespace, but the method test
            // is a substring match, so "Run" also matches "RunAsync"; frames with no declaring
            // type are skipped.
            if (caller.DeclaringType != null && className == type && caller.Name.Contains(method))
            {
                return true;
            }    
        }

        return false;
    }
}
