/*
 * View model base for "new feature" tip windows. The constructor reads this view's stored "do not
 * show again" flag from the settings dictionary, keyed by view name with a factory giving false.
 * It then picks the animation for the current theme, wires GotItCommand to the close action, and
 * subscribes to theme changes so AnimationPath follows dark or light. ShouldNotShowAgain changes
 * only in memory until SaveShouldNotShowAgain writes it under the view name and saves the
 * settings.
 */
using System;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DataValueSharedInterfaces;

namespace DebuggerShared.Discoverability
{
    public abstract class DiscoverabilityViewModelBase : ObservableObject
    {
        private readonly string _viewName;
        private readonly Action _closeAction;
        private bool _shouldNotShowAgain;
        private readonly string _darkAnimationPath;
        private readonly string _lightAnimationPath;
        private string _animationPath;
        private bool _isHigh;
        private readonly IThemingManager _themingManager;

        protected DiscoverabilityViewModelBase(String viewName,string darkAnimationPath, string lightAnimationPath, Action closeAction, string title, IThemingManager themingManager)
        {
            _shouldNotShowAgain = ElviRioSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary.GetOrCreateValue(viewName, _ => false);
            _viewName = viewName;
            _darkAnimationPath = darkAnimationPath;
            _lightAnimationPath = lightAnimationPath;
            // Without a theming manager, the light animation is used and never changes, since no
            // event subscription is made.
            AnimationPath = themingManager == null ? lightAnimationPath : GetAnimationPath(themingManager.CurrentTheme);
            _closeAction = closeAction;
            Title = title;

            GotItCommand = new RelayCommand(GotIt);

            _themingManager = themingManager;
            if (themingManager != null)
                themingManager.ThemeChanged += ThemingManagerOnThemeChanged;
        }

        /// <summary>
        /// Setting AnimationPath raises PropertyChanged, so bindings pick up the animation for the
        /// new theme.
        /// </summary>
        private void ThemingManagerOnThemeChanged(object sender, ThemeChangedEventArgs themeChangedEventArgs)
        {
            AnimationPath = GetAnimationPath(themeChangedEventArgs.Theme);
        }

        private string GetAnimationPath(VsTheme theme)
        {
            // Any theme other than Dark uses the light animation.
            return theme == VsTheme.Dark ? _darkAnimationPath : _lightAnimationPath;
        }

        private void GotIt(object o)
        {
            // Closing does not store the checkbox value; SaveShouldNotShowAgain has to be called
            // separately.
            if (_themingManager != null)
                _themingManager.ThemeChanged -= ThemingManagerOnThemeChanged;
            _closeAction.Invoke();
        }

        public void SaveShouldNotShowAgain()
        {
            ElviRioSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary[_viewName] = ShouldNotShowAgain;
            ElviRioSettings.Default.Save();
        }

        public string Title { get; }

        public string AnimationPath
        {
            get { return _animationPath; }
            set { _animationPath = value; RaisePropertyChanged(nameof(AnimationPath)); }
        }

        public ICommand GotItCommand { get; set; }

        /// <summary>
        /// Returns true in this base without consulting ShouldNotShowAgain; derived classes can
        /// override it.
        /// </summary>
        public virtual bool ShouldShow() => true;

        public bool ShouldNotShowAgain
        {
            get { return _shouldNotShowAgain; }
            set
            {
                _shouldNotShowAgain = value;
                RaisePropertyChanged(nameof(ShouldNotShowAgain));
            }
        }

        public bool IsHigh
        {
            get { return _isHigh; }
            set { _isHigh = value; RaisePropertyChanged(nameof(IsHigh)); }
        }
    }
}
