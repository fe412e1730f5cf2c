/*
 * Describes paths from a debugged object to a value shown for it. A path is either a named member
 * or a user-written expression in which [obj] stands for the object. Custom expressions are kept
 * per type in ElviRioSettings, are saved or deleted there, and are shortened for display by
 * reading a trailing "//" comment. When evaluated, an expression either runs at once or returns a
 * refresh placeholder. Results are cached in the variable's SavedCustomExpressions, keyed by raw
 * text, so the placeholder and later evaluations reuse them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>
    /// This class holds all the expressions to star and serializes them.
    /// There can be many different expressions for the same type
    /// </summary>
    public class StarredExpressionIDsByTypeFullName : SerializableDictionary<string, List<string>>
    {

    }

    /// <summary>
    /// This class is the collections of custom expressions for each type
    /// </summary>
    public class CustomExpressionsByTypeFullName : SerializableDictionary<string, List<CustomExpressionObjectPath>>
    {

    }

    /// <summary>
    /// A path is identified by its related type's full name together with its display name.
    /// DisplayName is used rather than InternalName, so differently written expressions that
    /// display alike count as equal.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Expression DisplayName={DisplayName} RelatedToType:={RelatedToType} Relation: {Relation}")]
    public abstract class ObjectPath : IEquatable<ObjectPath>, INotifyPropertyChanged
    {
        [UsedImplicitly]
        public abstract string DisplayName { get; }

        public abstract string UniqueID { get; set; }

        /// <summary>
        /// Returns a unique key useful for starring
        /// For IMembers it is a reference to the member name in the object
        /// For custom expression - it is the actual expression
        /// </summary>
        public abstract string InternalName { get; set; }

        /// <summary>
        /// Produces the value this path leads to on the given variable. Only custom expressions
        /// honour the permission flag.
        /// </summary>
        public abstract IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions);

        /// <summary>
        /// The key under which the path is starred. Members use their name and custom expressions
        /// use their generated id.
        /// </summary>
        public abstract string GetStarID();

        protected ObjectPath(string relatedToType)
        {
            this.RelatedToType = relatedToType;
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        protected ObjectPath()
        {
        }

        /// <remarks>
        /// We can't make this readonly because otherwise XML deserializer crashes :-/
        /// </remarks>
        public string RelatedToType { get; set; }

        /// <summary>
        /// Because DisplayName is prettified, the custom expressions "[obj].Count" and "Count" both
        /// display as "Count" and compare equal. This overload does not check the runtime type.
        /// </summary>
        public bool Equals(ObjectPath other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // We must compare the type fullNames instead of raw types, as we might have gone through different dynamic domains and erased our "types"
            return Equals(other.RelatedToType, RelatedToType) && Equals(other.DisplayName, DisplayName);
        }

        /// <summary>
        /// Unlike Equals(ObjectPath), this overload also requires the exact same runtime type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ObjectPath) obj);
        }

        public override int GetHashCode()
        {
            // A null RelatedToType hashes as 0, matching Equals, which treats two null types as
            // equal.
            return (RelatedToType?.GetHashCode() ?? 0)^(DisplayName.GetHashCode());
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True when the type itself or any type in its inheritance hierarchy has the related full
        /// name. A null type gives false.
        /// </summary>
        public bool AppliesTo(ITypeSymbol type)
        {
            return type != null && type.GetInheritanceHierarchy().Any(t => t.GetFullyQualifiedMetadataName() == RelatedToType);
        }
    }

    /// <summary>
    /// A path to a named data member. Its UniqueID, InternalName and star id are all fixed to the
    /// member name. The UniqueID setter discards its value, and the InternalName setter throws.
    /// </summary>
    public class MemberReferenceObjectPath : ObjectPath
    {
        public string DataMemberName { get; private set; }


        public MemberReferenceObjectPath(string relatedToType, string dataMemberName) : base(relatedToType)
        {
            DataMemberName = dataMemberName;
        }

        public override string DisplayName
        {
            get { return DataMemberName; }
        }

        public override string UniqueID { get { return DataMemberName;} set {} }

        public override string InternalName
        {
            get { return DataMemberName; }
            set { throw new NotSupportedException(); }
        }

        public override IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions)
        {
            // The member is looked up by name on the variable. The permission flag has no effect
            // here.
            return variable.GetMemberForComparison(DataMemberName);
        }

        public override string GetStarID()
        {
            return DisplayName;
        }
    }

    [Serializable]
    public class CustomExpressionObjectPath : ObjectPath
    {
        /// <summary>
        /// "//" marks where a display label starts in the expression text. [obj] stands for the
        /// evaluated variable.
        /// </summary>
        public const string CommentSeperator = "//";
        public const string ObjKeyword = "[obj]";

        string _customExpressionRawText;

       /// <summary>
        /// This indicates whether this object was just created or loaded from XML
        /// </summary>
        [XmlIgnore]
        public bool HasntBeenSavedYet { get; private set; }

        /// <summary>
        /// Deserialized instances count as already saved, so Save only persists them and never adds
        /// them to the list again.
        /// </summary>
        protected CustomExpressionObjectPath():base()
        {
            HasntBeenSavedYet = false;
        }

        /// <summary>
        /// The default text is the bare [obj] template. Evaluating it shows a hint, and Save
        /// refuses to store it. Every new instance gets a fresh GUID as its star id.
        /// </summary>
        public CustomExpressionObjectPath(string relatedToType, [NotNull]string customExpression = ObjKeyword) : base(relatedToType)
        {
            _uniqueID = Guid.NewGuid().ToString();
            _customExpressionRawText = customExpression;
            HasntBeenSavedYet = true;
        }

        /// <summary>
        /// The first save adds the instance to its type's list, and later saves only persist edits
        /// made to the same instance. Text still equal to the template is never stored.
        /// </summary>
        public void Save()
        {
            if (_customExpressionRawText != ObjKeyword)
            {
                // Read even when saved already: the provider writes the setting only when it was read since the last save
                var customExpressions = ElviRioSettings.Default.GetCustomExpressions(RelatedToType);
                if (HasntBeenSavedYet)
                {
                    //Add it if this is a new one
                    customExpressions.Add(this);
                }
                ElviRioSettings.Default.Save();
                HasntBeenSavedYet = false;
            }
        }

        /// <summary>
        /// List&lt;T&gt;.Remove falls back to the Equals(object) override here. It therefore
        /// removes the first entry with the same runtime type, related type and display name, which
        /// need not be this instance.
        /// </summary>
        public void Delete()
        {
            ElviRioSettings.Default.GetCustomExpressions(RelatedToType).Remove(this);
            ElviRioSettings.Default.Save();
        }

        private string _uniqueID;

        /// <summary>
        /// The public setter lets the XML serializer restore the saved id.
        /// </summary>
        public override string UniqueID { get { return _uniqueID; } set { _uniqueID = value; } }

        public override string InternalName
        {
            get { return _customExpressionRawText; }
            set { _customExpressionRawText = value; }
        }

        /// <summary>
        /// Display text is derived from the raw text each time and is not serialized.
        /// </summary>
        [XmlIgnore]
        public override string DisplayName
        {
            get { return PrettifyCustomExpressionName(_customExpressionRawText);}
        }

        /// <summary>
        /// The checks run in a fixed order. A variable that is not a DebugValue gives missing data.
        /// A cached result is returned even if the variable is stale, while a stale variable
        /// without a cache gives missing data. The bare template gives the hint link. If permission
        /// is requested, the result is a placeholder that evaluates on refresh. Otherwise the
        /// expression is evaluated now.
        /// </summary>
        public override IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions)
        {
            var dvLoa = variable as DebugValue;
            if (dvLoa == null) // can occur if we changed screen and the data is not evaluated
                return MissingDataValue.Instance;
    
            IDataValue savedValue;
            if (variable.SavedCustomExpressions.TryGetValue(InternalName, out savedValue))
            {
                return savedValue;
            }

            if (dvLoa.IsStale)
                return MissingDataValue.Instance;

            if (_customExpressionRawText == ObjKeyword)
            {
                return new InfoUrlDataValue("Enter a custom expression, e.g: \"My hash: \" + [obj].GetHashCode()", new HyperlinkData("More info", "http://www.vendor.example/custom-expressions/"));
            }
            if (askUserPermissionForCustomExpressions)
            {
                return new RefreshCustomExpressionDataValue(this, variable);
            }
            return EvaluateCustomExpression(dvLoa);
        }

        IDataValue EvaluateCustomExpression(DebugValue variable)
        {
            // The variable's name is wrapped in parentheses so operators in it bind as one
            // operand. For example, "[obj].Count // items" on a variable named list becomes
            // "(list).Count // items", which becomes "(list).Count " once the comment is cut.
            var customExpressionText = _customExpressionRawText.Replace(ObjKeyword, "(" + variable.InternalName + ")");
            if (FindIndexOfComment(customExpressionText) != -1)
            {
                customExpressionText = customExpressionText.Substring(0, FindIndexOfComment(customExpressionText));
            }
            var result = VisualStudioServices.DteDebugger.EvaluateWithSideEffects(customExpressionText, Consts.DEBUGGER_TIMEOUT_MILISEC);

            // The cache key is the raw text, so later EvaluateFor calls and refresh placeholders
            // return this result without evaluating again.
            variable.SavedCustomExpressions[InternalName] = result;

            return result;
        }


        public override string GetStarID()
        {
            return UniqueID;
        }

        //Takes a custom expression and displays it in a prettier way
        static string PrettifyCustomExpressionName(string customExpressionName)
        {
            var indexOfComment = FindIndexOfComment(customExpressionName);
            if (indexOfComment != -1) //Got a comment
            {
                return customExpressionName.Substring(indexOfComment + CommentSeperator.Length).Trim();
            }
            if (customExpressionName.StartsWith("[obj].") && customExpressionName.IndicesOf("[obj].", true).Count() == 1 && customExpressionName.Length > "[obj].".Length)
            {
                return customExpressionName.Substring(ObjKeyword.Length + 1);
            }
            return customExpressionName;
        }

        /// <summary>
        /// Returns the index of the first "//" after the parsed expression ends, or -1. [obj] is
        /// first replaced by an equal-length run of letters, so Roslyn parses it as an identifier
        /// and offsets stay unchanged. Searching only from the expression's end keeps a "//" inside
        /// a string literal, as in "\"a//b\" // note", from being taken as the comment.
        /// </summary>
        static int FindIndexOfComment(string customExpressionName)
        {
            var indexOfComment = -1;
            customExpressionName = customExpressionName.Replace(ObjKeyword, new string('a', ObjKeyword.Length));
            var expression = Microsoft.CodeAnalysis.CSharp.SyntaxFactory.ParseExpression(customExpressionName);
            if (expression != null)
            {
                indexOfComment = customExpressionName.IndexOf(CommentSeperator, expression.GetEndLocation().Column - 1, StringComparison.Ordinal);
            }
            return indexOfComment;
        }
    }

    /// <summary>
    /// A value that stands in a cell until a refresh. Implementations return themselves from
    /// GetValue when evaluation is not allowed and nothing is available yet.
    /// </summary>
    public abstract class RefreshButtonDataValue : BlankDataValue
    {
        public abstract IDataValue GetValue(bool allowEvaluation);

        public abstract string RefreshButtonText { get; }
    }

    public class RefreshCustomExpressionDataValue : RefreshButtonDataValue
    {
        private readonly CustomExpressionObjectPath _customExp;
        private readonly IDataValue _variable;

        public RefreshCustomExpressionDataValue(CustomExpressionObjectPath customExp, IDataValue variable)
        {
            _customExp = customExp;
            _variable = variable;
        }

        public override string DisplayName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// A cached result is returned first. Evaluation passes false for permission, so it yields
        /// the real value and never another placeholder. Without permission it returns itself,
        /// which the cell then keeps showing.
        /// </summary>
        public override IDataValue GetValue(bool allowEvaluation)
        {
            IDataValue cachedValue;
            if(_variable.SavedCustomExpressions.TryGetValue(_customExp.InternalName, out cachedValue))
                return cachedValue;

            if (allowEvaluation)
                return _customExp.EvaluateFor(_variable, false);

            return this;
        }

        public override string RefreshButtonText
        {
            get { return "Refreshing will re-evaluate the expression."; }
        }

        /// <summary>
        /// Renaming is ignored, and the placeholder is returned unchanged.
        /// </summary>
        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }

    /// <summary>
    /// Holds an expression that needs all threads running to evaluate. Lazy ensures it is evaluated
    /// at most once, and only after the first GetValue call that allows evaluation.
    /// </summary>
    public class RequiresAllThreadsToRunValue : RefreshButtonDataValue
    {
        private readonly string _displayName;
        private readonly string _internalName;
        private readonly Lazy<IDataValue> _value;

        public RequiresAllThreadsToRunValue(string displayName, string internalName)
        {
            _displayName = displayName;
            _internalName = internalName;
            _value = new Lazy<IDataValue>(EvaluateWithThreadSlip);
        }

        private IDataValue EvaluateWithThreadSlip()
        {
            return new VsSDKExpressionEvaluator().EvaluateExpression(_internalName, true, 10000u, true, false);
        }

        public override string DisplayName
        {
            get { return _displayName; }
        }

        public override IDataValue GetValue(bool allowEvaluation)
        {
            // Once evaluated, the stored result is returned even when evaluation is no longer
            // allowed.
            if (!allowEvaluation && !_value.IsValueCreated)
            {
                return this;
            }
            return _value.Value;
        }

        public override string RefreshButtonText
        {
            get
            {
                return  "Function evaluation requires all threads to run.";
            }
        }

        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }

}
