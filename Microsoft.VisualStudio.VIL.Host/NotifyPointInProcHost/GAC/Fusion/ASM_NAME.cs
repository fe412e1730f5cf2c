/*
 * The ids of the properties an IAssemblyName carries (fusion.h's ASM_NAME), as IAssemblyName's
 * SetProperty/GetProperty take them; nothing here names a property yet.
 */
namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost.GAC.Fusion
{
    enum ASM_NAME
    {
    }
}
