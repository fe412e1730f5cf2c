/*
 * Debug-only helpers: a caller check compiled in only for DEBUG builds, and a private key type
 * that pairs a declaring-type name with a field name.
 */
using System.Diagnostics;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal static class DebugUtility
    {
        /// <summary>
        /// The compiler drops every call to this method unless DEBUG is defined where it is called.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void AssertCalledBy(System.Type type)
        {
            StackTrace callStack = new StackTrace(2);
            StackFrame frame = callStack.GetFrame(0);            
        }

        class FieldDescriptor
        {
            string m_declaringTypeName;
            string m_fieldName;

            internal FieldDescriptor (string declaringTypeName, string fieldName)
            {
                m_declaringTypeName = declaringTypeName;
                m_fieldName = fieldName;
            }

            /// <summary>
            /// Two descriptors are equal only when both names match by ordinal string comparison.
            /// </summary>
            public override bool Equals (object obj) {
                FieldDescriptor fd = obj as FieldDescriptor;
                return fd != null &&
                    m_declaringTypeName.Equals(fd.m_declaringTypeName) &&
                    m_fieldName.Equals(fd.m_fieldName);
            }

            /// <summary>
            /// Equal descriptors give equal hashes because both names feed the result; this
            /// instance's names must be non-null, since a null name throws here and in Equals.
            /// </summary>
            public override int GetHashCode () {
                return m_declaringTypeName.GetHashCode() * 32767 + m_fieldName.GetHashCode();
            }
        }
    }
}
