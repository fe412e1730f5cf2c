/*
 * Resolves view models from the Visual Studio MEF container, which is captured once when this
 * shared locator is created. ResolveViewModel asks that container for the export of the requested
 * ObservableObject type.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using Microsoft.VisualStudio.ComponentModelHost;

namespace DebuggerShared.Package
{
    /// <summary>
    /// Resolves view models.
    /// </summary>
    [InheritedExport]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ViewModelLocator
    {
        private readonly IComponentModel _serviceLocator;
        public ViewModelLocator()
        {
            _serviceLocator = VisualStudioServices.ComponentModel;
        }

        public T ResolveViewModel<T>() where T: ObservableObject
        {
            return _serviceLocator.GetService<T>();
        }
    }
}
