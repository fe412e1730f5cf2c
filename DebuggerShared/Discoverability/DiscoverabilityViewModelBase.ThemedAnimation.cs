/*
 * Base view model for a discoverability window. It shows a title and an animation chosen for the
 * current Visual Studio theme, and swaps the animation when the theme changes. "Got it" saves the
 * don't-show-again choice under the view name and then closes the window. The close action it
 * wraps also unsubscribes from ThemeChanged, so the constructor's subscription ends when the
 * window closes this way.
 */
using System;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DataValueSharedInterfaces;

namespace DebuggerShared.Discoverability
{
    internal abstract class DiscoverabilityViewModelBase : ObservableObject
    {
        private readonly string _viewName;
        private readonly Action _closeAction;

        private bool _shouldNotShowAgain;
        private string _darkAnimationPath;
        private readonly string _lightAnimationPath;
        private string _animationPath;

        protected DiscoverabilityViewModelBase(string viewName, 
                                               string darkAnimationPath, 
                                               string lightAnimationPath, 
                                               Action closeAction, 
                                               string title, 
                                               IThemingManager themingManager)
        {
            // Reads the saved choice for this view name; the factory supplies false for a name
            // with no entry.
            _shouldNotShowAgain = ElviRioSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary.GetOrCreateValue(viewName, _ => false);
            _viewName = viewName;
            _darkAnimationPath = darkAnimationPath;
            _lightAnimationPath = lightAnimationPath;
            AnimationPath = GetAnimationPath(themingManager.CurrentTheme);
            _closeAction = () => { themingManager.ThemeChanged -= ThemingManagerOnThemeChanged; closeAction(); };
            Title = title;
            GotItCommand = new RelayCommand(GotIt);
            themingManager.ThemeChanged += ThemingManagerOnThemeChanged;
        }

        private void ThemingManagerOnThemeChanged(object sender, ThemeChangedEventArgs themeChangedEventArgs)
        {
            AnimationPath = GetAnimationPath(themeChangedEventArgs.Theme);
        }

        private string GetAnimationPath(VsTheme theme)
        {
            // Any theme other than DarkTheme gets the light animation.
            return theme == VsTheme.DarkTheme ? _darkAnimationPath : _lightAnimationPath;
        }

        private void GotIt(object o)
        {
            // Stored under the view name and saved at once, so the choice persists with the
            // settings.
            ElviRioSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary[_viewName] = ShouldNotShowAgain;
            ElviRioSettings.Default.Save();
            _closeAction();
        }

        public string Title { get; }

        public string AnimationPath
        {
            get { return _animationPath; }
            set
            {
                _animationPath = value;
                RaisePropertyChanged(nameof(AnimationPath));
            }
        }

        public ICommand GotItCommand { get; set; }

        /// <summary>
        /// Subclasses can override this to add their own conditions; the base always allows
        /// showing.
        /// </summary>
        public virtual bool ShouldShow()
        {
            return true;
        }

        public bool ShouldNotShowAgain 
        { 
            get { return _shouldNotShowAgain; }
            set 
            { 
                _shouldNotShowAgain = value;
                RaisePropertyChanged(nameof(ShouldNotShowAgain));
            }
        }
    }
}
