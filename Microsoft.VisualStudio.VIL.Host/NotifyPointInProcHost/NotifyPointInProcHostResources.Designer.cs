namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class NotifyPointInProcHostResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal NotifyPointInProcHostResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager(
                        "Microsoft.VisualStudio.Vil.NotifyPointInProcHost.NotifyPointInProcHostResources",
                        typeof(NotifyPointInProcHostResources).Assembly);
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ProfilerPDQException
        {
            get
            {
                return ResourceManager.GetString("ProfilerPDQException", resourceCulture);
            }
        }
    }
}
