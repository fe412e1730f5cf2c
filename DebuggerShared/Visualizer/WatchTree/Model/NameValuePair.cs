/*
 * One name/value cell of the value tree, bound to WPF. It keeps the shown data value, and if that
 * value is a refresh placeholder it exposes flags that switch on a refresh button, a hyperlink or
 * a custom-expression prompt. UpdateRefreshButton swaps the placeholder for its real result and
 * raises change events so the bound view redraws.
 */
using System;
using System.ComponentModel;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public class NameValuePair : INotifyPropertyChanged
    {
        private readonly string _name;
        private object _value;
        private readonly string _columnItWillBeShownIn;
        private IDataValue _variableShown;
        /// <summary>
        /// This is a plain field rather than only a property, because UpdateRefreshButton writes it
        /// directly as an out argument.
        /// </summary>
        private bool _showCurlyBraceAroundValue;

        public bool ShowCurlyBraceAroundValue
        {
            get { return _showCurlyBraceAroundValue; }
            private set { _showCurlyBraceAroundValue = value;}
        }

        public string Name
        {
            get { return _name; }
        }

        public object Value
        {
            get { return _value; }
            private set
            {
                _value = value;
                PropertyChanged.Fire(this, "Value");
            }
        }

        /// <summary>
        /// WPF shared size group names must start with a letter, and Math.Abs drops any minus sign
        /// from the hashes. Cells with the same name in the same column get the same group and so
        /// line up in width.
        /// </summary>
        [UsedImplicitly]
        public string SharedSizeGroupName
        {
            get
            {
                return "a" + Math.Abs(_name.GetHashCode()) + Math.Abs(_columnItWillBeShownIn.GetHashCode());
            }
        }

        [CanBeNull]
        public IDataValue VariableShown
        {
            get { return _variableShown; }
        }

        /// <summary>
        /// True while the shown value is still a placeholder that needs a refresh to produce its
        /// real value.
        /// </summary>
        public bool ShowRefreshButton
        {
            get { return VariableShown is RefreshButtonDataValue;}
        }

        public bool ShowHyperlink
        {
            get { return VariableShown is InfoUrlDataValue; }
        }

        public HyperlinkData Hyperlink
        {
            get
            {
                var dataValue = VariableShown as InfoUrlDataValue;
                return dataValue == null ? null : dataValue.Link;
            }
        }

        public bool ShowCustomExpressionRefreshPopUp
        {
            get { return VariableShown is RefreshCustomExpressionDataValue; }
        }

        [UsedImplicitly]
        public string RefreshButtonText
        {
            get
            {
                var value = VariableShown as RefreshButtonDataValue;
                return value == null ? string.Empty : value.RefreshButtonText;
            }
        }

        [UsedImplicitly]
        public bool ShowRefreshText
        {
            // The refresh text is shown only for an unnamed cell that still holds a placeholder.
            get { return ShowRefreshButton && String.IsNullOrEmpty(Name); } 
        }

        public NameValuePair(string name, object value, string columnItWillBeShownIn, IDataValue variableShown, bool shouldEmphasize = false, bool showCurlyBranceAroundValue = false, bool isObjectID = false, ObjectPath path = null)
        {
            _name = name;
            _value = value;
            _columnItWillBeShownIn = columnItWillBeShownIn;
            _variableShown = variableShown;
            ShouldEmphasize = shouldEmphasize;
            IsObjectID = isObjectID;
            Path = path;
            _showCurlyBraceAroundValue = showCurlyBranceAroundValue;
            PropertyChanged = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// forceLoad is passed through to the placeholder, which may evaluate or return itself. A
        /// null result leaves the cell unchanged. The out argument writes the brace flag straight
        /// into the field, bypassing the setter, so that flag's change event is raised separately
        /// after Value is set.
        /// </summary>
        public void UpdateRefreshButton(bool forceLoad)
        {
            var dataValue = VariableShown as RefreshButtonDataValue;
            if (dataValue != null)
            {
                var resultDataValue = dataValue.GetValue(forceLoad);
                if (resultDataValue != null)
                {
                    _variableShown = resultDataValue;
                    Value = StarredValuesObtainer.GetTextForStarredValue(resultDataValue, true, true, out _showCurlyBraceAroundValue);
                    PropertyChanged.Fire(this, "ShowRefreshButton");
                    PropertyChanged.Fire(this, "ShowRefreshText");
                    PropertyChanged.Fire(this, "ShowCurlyBraceAroundValue");
                }
            }
        }

        [UsedImplicitly]
        public string ColumnName
        {
            get { return _columnItWillBeShownIn; }
        }

        /// <summary>
        /// Any non-empty name counts as starred.
        /// </summary>
        public bool IsStarred
        {
            get { return !string.IsNullOrEmpty(_name); }
        }

        public override string ToString()
        {
            // Name and value are joined with no separator. For example, name "Id" and value 5 with
            // braces gives "Id{5}".
            var valueString = ShowCurlyBraceAroundValue ? "{" + Value + "}" : Value.ToString();
            return Name + valueString;
        }

        public bool ShouldEmphasize
        {
            get; set;
        }

        public bool IsObjectID { get; set; }

        public ObjectPath Path { get; set; }

    }
}
