/*
 * Immutable pairing of message text with its severity, built by the toast behavior and passed to
 * the adorner for display.
 */
namespace SolvaVex.Infrastructure.Common.UI.Controls.Toast
{
    public class ToastMessage
    {
        public ToastMessageType MessageType { get; private set; }
        public string Message { get; private set; }

        public ToastMessage(ToastMessageType messageType, string message)
        {
            MessageType = messageType;
            Message = message;
        }
    }
}
