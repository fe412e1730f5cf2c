/*
 * Serializable interpreter exception that carries only a message, with no other constructors.
 */
namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost
{
    using System;
    using Ilrun;

    [Serializable]
    internal class UnresolvedAssemblyException : BaseInterpreterException 
    {
        public UnresolvedAssemblyException(string message) : base(message) { }
    }
}
