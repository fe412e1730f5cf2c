using System;
using System.IO;
using System.Text;
using DebuggerShared.Extension_Methods.Helpers;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.Exceptions
{
    public class StackTraceElement : AbstractStackFrame
    {
        public bool HasSourceFile
        {
            get { return !String.IsNullOrEmpty(SourceFile) && File.Exists(SourceFile); }
        }

        public string SourceFile { get; }

        public int? LineNumber { get; }

        /// <summary>
        /// Returns '[', the bracket that opens the generic argument list in signatures such as
        /// M[T,P](p1).
        /// </summary>
        protected override char GenericsSaperator => '[';

        internal StackTraceElement(string methodSignature, string srcFile, int? lineNumber)
            : base(methodSignature)
        {
            if (String.IsNullOrEmpty(methodSignature))
            {
                // An empty or null signature is rejected, so every element has a method name.
                throw new ArgumentNullException(nameof(methodSignature));
            }

            SourceFile = srcFile;
            LineNumber = lineNumber;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(MethodSignature);
            if (!String.IsNullOrEmpty(SourceFile))
            {
                sb.Append(" in ").Append(SourceFile);
                if (LineNumber.HasValue)
                {
                    sb.Append(":line ").Append(LineNumber);
                }
            }

            return sb.ToString();
        }
    }
}
