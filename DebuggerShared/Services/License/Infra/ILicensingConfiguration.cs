/*
 * Holds licensing state as settable properties: the raw server response bytes, machine identity
 * and secret, user and organization details, and a subscription end date kept as a string.
 */
using DebuggerShared.Visualizer;

namespace DebuggerShared.Services.License.Infra
{
    public interface ILicensingConfiguration
    {
        byte[] ServerResponseBlob { get; set; }
        string MachineId { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Email { get; set; }
        string MachineSecret { get; set; }
        string OrganizationName { get; set; }
        string OrganizationId { get; set; }
        string SubscriptionEndDate { get; set; }
    }
}
