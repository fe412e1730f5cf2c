/*
 * Three toast message kinds: error, warning and information.
 */
namespace SolvaVex.Infrastructure.Common.UI.Controls.Toast
{
    public enum ToastMessageType
    {
        Error,
        Warning,
        Information
    }
}
