/*
 * Defines the view model for context-menu entries and the builders that fill it. A
 * MenuItemBuilder<T> turns a context into a MenuItemViewModel by calling overridable getters.
 * CreateControl then turns that model into a WPF MenuItem or Separator, recursing for submenus and
 * attaching a cloned behavior. MakeHeader turns a format string with {n} placeholders into
 * RichText whose argument fragments are colored with the theme's emphasis brush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Shapes;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Themes;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Commands.Menus
{
    public class MenuItemViewModel : ObservableObject
    {
        /// <summary>
        /// One shared instance serves every menu. CreateControl returns a new Separator on each
        /// call, so the same model can appear in many menus.
        /// </summary>
        public static readonly MenuItemViewModel Seperator = new MenuItemViewModel
        {
            MenuItemType = MenuItemType.Seperator
        };

        public const double DefaultIconWidth = 14;
        public const double DefaultIconHeight = 14;

        public MenuItemType MenuItemType { get; set; }
        public string Icon { get; set; }
        public RichText Header { get; set; }
        public string InputGestureText { get; set; }
        public Visibility Visibility { get; set; }
        public bool IsChecked { get; set; }
        public ISolvaVexBehaviour Behaviour { get; set; }

        /// <summary>
        /// Concatenates Consts.ResourcesPath with the Icon key; for example, Icon "DontShow" gives
        /// ResourcesPath + "DontShow". Returns null when Icon is null or empty.
        /// </summary>
        public Uri IconUri
        {
            get
            {
                if (!string.IsNullOrEmpty(Icon))
                {
                    return new Uri(Consts.ResourcesPath + Icon);
                }

                return null;
            }
        }

        public MenuItemPriority Priority { get; set; }

        /// <summary>
        /// True when the integer value of Priority exceeds 10.
        /// </summary>
        public bool IsEmphasized
        {
            get
            {
                return (int)Priority > 10;
            }
        }

        public OzCommand Command { get; set; }
        public object CommandParameter { get; set; }
        public IEnumerable<MenuItemViewModel> Children { get; set; }

        /// <summary>
        /// The icon size applies only to this item; submenu children are created with the default
        /// 14 by 14.
        /// </summary>
        public Control CreateControl(double iconWidth = DefaultIconWidth, double iconHeight = DefaultIconHeight)
        {
            // Separators are checked first, so any other properties set on a separator model are
            // ignored.
            if (MenuItemType == MenuItemType.Seperator)
            {
                return new Separator();
            }

            var menuItem = new MenuItem
            {
                Icon = GetIcon(IconUri, iconWidth, iconHeight),
                Header = Header,
                Visibility = Visibility,
                IsChecked = IsChecked
            };

            // A null gesture text leaves the MenuItem's own default in place.
            if (InputGestureText != null)
            {
                menuItem.InputGestureText = InputGestureText;
            }

            // Any other MenuItemType gets neither a command nor children, so it renders as an
            // inert item.
            switch (MenuItemType)
            {
                case MenuItemType.Command:
                    menuItem.CommandParameter = CommandParameter;
                    menuItem.Command = Command;
                    break;
                case MenuItemType.Submenu:
                    // Each child calls CreateControl with no arguments, so it uses the default
                    // icon size rather than the parent's.
                    Children.ForEach(c => menuItem.Items.Add(c.CreateControl()));
                    break;
            }

            if (Behaviour != null)
            {
                // The model's behavior is cloned for each control, because one model can be
                // rendered many times and a behavior attaches to only one element.
                Interaction.GetBehaviors(menuItem).Add(Behaviour.CloneBehavior());
            }

            return menuItem;
        }

        public void Emphasize()
        {
            // Changes the existing header fragments in place, so every later control built from
            // this model shows bold text. Header must be non-null.
            Header.Fragments.ForEach(f => f.FontWeight = FontWeights.Bold);
        }

        private object GetIcon(Uri iconUri, double iconWidth, double iconHeight)
        {
            // A DrawingBrush found in the application resources under the Icon key wins and is
            // drawn as a rectangle of the requested size. A resource that is not a DrawingBrush
            // falls through to the bitmap path.
            if (!string.IsNullOrWhiteSpace(Icon) && Application.Current.Resources.Contains(Icon))
            {
                var resource = Application.Current.Resources[Icon];
                var drawingBrush = resource as DrawingBrush;
                if (drawingBrush != null)
                {
                    return new Rectangle
                    {
                        Fill = drawingBrush,
                        Width = iconWidth,
                        Height = iconHeight
                    };
                }
            }

            if (iconUri != null)
            {
                // The bitmap image is given no explicit width or height.
                return new Image { Source = new System.Windows.Media.Imaging.BitmapImage(iconUri) };
            }

            return null;
        }
    }

    public abstract class MenuFactory<T> where T : class
    {
        protected MenuFactory()
        {
        }
    }

    public abstract class MenuItemBuilder
    {
        /// <summary>
        /// The capturing group makes Regex.Split keep each placeholder as its own element. For
        /// example, "Show {0} now" splits into "Show ", "{0}", and " now".
        /// </summary>
        private static readonly Regex _positionalArgumentRegex = new Regex(@"({\d+})");

        /// <summary>
        /// isBold sets the weight of every fragment, placeholders included. args are matched to
        /// placeholders by the number inside the braces.
        /// </summary>
        protected static RichText MakeHeader(string format, bool isBold = false, params string[] args)
        {
            return new RichText(_positionalArgumentRegex.Split(format)
                .Select(s => MakeFragment(s, args, isBold ? FontWeights.Bold : FontWeights.Regular)));
        }

        private static RichTextFragment MakeFragment(string s, string[] args, FontWeight fontWeight)
        {
            // Literal pieces keep the default color. These include the empty strings Split
            // produces when a placeholder is at the start or end of the format.
            if (!_positionalArgumentRegex.Match(s).Success)
            {
                return new RichTextFragment(s, fontWeight);
            }

            // For example, "{1}" trims to "1" and selects args[1]. A number outside the args array
            // throws.
            int argIndex = int.Parse(s.Trim('{', '}'));

            // Trimming arguments so they don't exceed the screen size
            return new RichTextFragment(args[argIndex].TrimIfNeeded(17), (Brush)Application.Current.Resources[ThemeResourcesText.QuickActionEmphasisColorBrushKey], fontWeight);
        }
    }

    /// <summary>
    /// Subclasses must supply an icon and a header. The other getters default to null, false, and
    /// MenuItemPriority.Default. Build leaves Visibility at its default, which is Visible.
    /// </summary>
    public abstract class MenuItemBuilder<T> : MenuItemBuilder, IMenuItemBuilder<T> where T : class
    {
        protected abstract string GetIcon(T context);
        protected abstract RichText GetHeader(T context);

        protected virtual string GetInputGestureText(T context)
        {
            return null;
        }

        protected virtual ISolvaVexBehaviour GetBehavior(T context)
        {
            return null;
        }

        protected virtual bool GetIsChecked(T context)
        {
            return false;
        }

        protected virtual MenuItemPriority GetPriority(T context)
        {
            return MenuItemPriority.Default;
        }

        public virtual MenuItemViewModel Build(T context)
        {
            return new MenuItemViewModel
            {
                Icon = GetIcon(context),
                InputGestureText = GetInputGestureText(context),
                Header = GetHeader(context),
                Behaviour = GetBehavior(context),
                IsChecked = GetIsChecked(context),
                Priority = GetPriority(context),
            };
        }
    }
}
