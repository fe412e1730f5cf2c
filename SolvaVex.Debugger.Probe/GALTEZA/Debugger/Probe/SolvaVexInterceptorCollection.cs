/*
 * Supplies the interceptors for proxies. The list always holds exactly one SolvaVexInteceptor,
 * created along with the collection, and both enumerators walk that same list, so every caller
 * sees the same single instance.
 */
using System.Collections;
using System.Collections.Generic;
using GALTEZA.Debugger.Probe.Interception;
using GALTEZA.Debugger.Probe.StaticProxy.Interceptor;

namespace GALTEZA.Debugger.Probe
{
    public class SolvaVexInterceptorCollection : IDynamicInterceptorCollection
    {
        private readonly List<IDynamicInterceptor> _interceptors;

        public SolvaVexInterceptorCollection()
        {
            _interceptors = new List<IDynamicInterceptor> { new SolvaVexInteceptor() };
        }

        public IEnumerator<IDynamicInterceptor> GetEnumerator()
        {
            return _interceptors.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _interceptors.GetEnumerator();
        }
    }
}
