/*
 * Message box with a don't-show-again option. Its public Show and ShowHtml overloads fill in
 * defaults and all funnel into ShowInternal. Create builds a view model from the static
 * SettingsProvider and returns no window when that view model reports DontShowAgain. Otherwise the
 * constructor adds one button per MessageBoxButton choice. Clicking a button stores its tagged
 * MessageBoxResult in Result and closes the window, and ShowInternal returns that value, or None
 * when no window was created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.PlatformUI;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI;

namespace DebuggerShared.UI
{
    public partial class SolvaVexMessageBoxWindow
    {
        /// <summary>
        /// Shared by every message box: Create hands it to each new view model together with the
        /// dontShowAgainSetting name.
        /// </summary>
        public static ISettingsProvider SettingsProvider { get; set; }

        /// <summary>
        /// Null when the caller gave no overrides, and GetButtonText checks for that.
        /// </summary>
        private readonly Dictionary<MessageBoxResult, string> _customButtonsTexts;

        public MessageBoxResult Result { get; private set; }
            
        public static void ShowHtml(string title, string text, string dontShowAgainSetting)
        {
            ShowHtml(title, text, dontShowAgainSetting, null, MessageBoxButton.OK);
        }
        public static void ShowHtml(string title, string text)
        {
            ShowHtml(title, text, null, null, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string title, string text, string dontShowAgainSetting)
        {
            return Show(title, text, dontShowAgainSetting, null, MessageBoxButton.OK);
        }

        /// <summary>
        /// A call with exactly three strings binds to the overload above, which needs no optional
        /// parameter, so this one is chosen only when a button is also passed.
        /// </summary>
        public static MessageBoxResult Show(string title, string text, string dontShowAgaintSetting, MessageBoxButton button = MessageBoxButton.OK)
        {
            return Show(title, text, dontShowAgaintSetting, null, button);
        }

        public static MessageBoxResult Show(string title, string text, MessageBoxButton button = MessageBoxButton.OK)
        {
            return Show(title, text, null, null, button);
        }


        public static MessageBoxResult Show(string title, string text, string dontShowAgainSetting, string dontShowAgainTextMessage, MessageBoxButton buttons, bool showAsDialog = true, Dictionary<MessageBoxResult, string> buttonsTexts = null)
        {
            return ShowInternal(title, text, dontShowAgainSetting, dontShowAgainTextMessage, buttons, showAsDialog, buttonsTexts);
        }

        public static MessageBoxResult ShowHtml(string title, string text, string dontShowAgainSetting, string dontShowAgainTextMessage, MessageBoxButton buttons, bool showAsDialog = true, Dictionary<MessageBoxResult, string> buttonsTexts = null)
        {
            return ShowInternal(title, text, dontShowAgainSetting, dontShowAgainTextMessage, buttons, showAsDialog, buttonsTexts, true);
        }

        private static SolvaVexMessageBoxWindow Create(string title, string text, string dontShowAgainSetting, string dontShowAgainTextMessage, MessageBoxButton buttons, Dictionary<MessageBoxResult, string> buttonsTexts, bool isHtml)
        {
            SolvaVexMessageBoxWindow dialog = null;
            var viewModel = new SolvaVexMessageBoxViewModel(SettingsProvider, title, text, dontShowAgainSetting, dontShowAgainTextMessage, isHtml);
            // When the view model reports that the user opted out, null is returned and nothing is
            // shown.
            if (!viewModel.DontShowAgain)
            {
                dialog = new SolvaVexMessageBoxWindow(viewModel, buttons, buttonsTexts);
            }
            return dialog;
        }

        private SolvaVexMessageBoxWindow(SolvaVexMessageBoxViewModel viewModel, MessageBoxButton buttons, Dictionary<MessageBoxResult, string> customButtonsTexts)
        {
            _customButtonsTexts = customButtonsTexts;
            ContentRendered += SolvaVexMessageBoxWindow_ContentRendered;
            InitializeComponent();
            DataContext = viewModel;

            // Buttons are added in the order listed, for example Yes, No, Cancel for YesNoCancel.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    AddButton(MessageBoxResult.OK);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton(MessageBoxResult.OK);
                    AddButton(MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton(MessageBoxResult.Yes);
                    AddButton(MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton(MessageBoxResult.Yes);
                    AddButton(MessageBoxResult.No);
                    AddButton(MessageBoxResult.Cancel);
                    break;
            }

            // The last button added becomes the Escape button: Cancel for OKCancel and
            // YesNoCancel, No for YesNo, and OK for OK.
            ButtonsStack.Children.OfType<Button>().Last().IsCancel = true;
        }

        void SolvaVexMessageBoxWindow_ContentRendered(object sender, System.EventArgs e)
        {
            // Switching to Manual and back to WidthAndHeight makes WPF size the window to its
            // content again once that content has rendered.
            SizeToContent = System.Windows.SizeToContent.Manual;
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
        }

        private void AddButton(MessageBoxResult buttonType)
        {
            // The result is kept in Tag so that Button_Click can read it back.
            ButtonsStack.Children.Add(new Button() { Tag = buttonType, Content = GetButtonText(buttonType) });
        }

        private string GetButtonText(MessageBoxResult buttonType)
        {
            // Example: with buttonsTexts {Yes: "Save"} and YesNo, the captions are "Save" and
            // "No".
            if (_customButtonsTexts == null || !_customButtonsTexts.ContainsKey(buttonType))
            {
                return buttonType.ToString();
            }
            return _customButtonsTexts[buttonType];
        }

        private static MessageBoxResult ShowInternal(string title, string text, string dontShowAgainSetting, 
            string dontShowAgainTextMessage, MessageBoxButton buttons, bool showAsDialog,
            Dictionary<MessageBoxResult, string> buttonsTexts, bool isHtml = false)
        {
            // None is what callers receive when the user opted out and no window exists.
            var result = MessageBoxResult.None;
            var dialog = Create(title, text, dontShowAgainSetting, dontShowAgainTextMessage, buttons, buttonsTexts, isHtml);
            if (dialog != null)
            {
                if (showAsDialog)
                {
                    // The active SolvaVex window, which may be null, becomes the owner of the
                    // modal box.
                    dialog.Owner = SolvaVexWindowBase.ActiveSolvaVexWindow;
                    dialog.ShowModal();
                }
                else
                {
                    // A modeless box stays on top and gets a normal single border.
                    dialog.Topmost = true;
                    dialog.WindowStyle = WindowStyle.SingleBorderWindow;
                    dialog.Show();
                }
                result = dialog.Result;
            }

            return result;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender must be a Button whose Tag holds a MessageBoxResult, as AddButton sets
            // up.
            var button = (Button)sender;
            Result = (MessageBoxResult)button.Tag;
            Close();
        }
    }
}
