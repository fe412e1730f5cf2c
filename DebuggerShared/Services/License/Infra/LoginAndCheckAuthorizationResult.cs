/*
 * Outcomes of a login plus authorization check: success or one failure reason.
 */
namespace DebuggerShared.Services.License.Infra
{
    public enum LoginAndCheckAuthorizationResult
    {
        AuthorizationOk,
        LoginFailed,
        NoSubscription,
        NoAuthorization,
    }
}
