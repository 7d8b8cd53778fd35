// Stand-in for Quantum Console's attributes, suggestion types and console component (working: read by the
// command processor; the console raises OnActivate/OnDeactivate when activated or deactivated).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QFSW.QC
{
    /// <summary>
    /// Which live objects an instance command runs on.
    /// </summary>
    public enum MonoTargetType
    {
        Single,
        All
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string aliasOverride)
            : this(aliasOverride, null)
        {
        }

        public CommandAttribute(string aliasOverride, string description, MonoTargetType targetType = MonoTargetType.Single)
        {
            Alias = aliasOverride;
            Description = description;
            MonoTarget = targetType;
        }

        public string Alias { get; }

        public string Description { get; }

        public MonoTargetType MonoTarget { get; }
    }

    /// <summary>
    /// Marks a command left out of release builds; the stand-in runs as a development build, so it keeps them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DisableInReleaseAttribute : Attribute
    {
    }

    public interface IQcSuggestorTag
    {
    }

    /// <summary>
    /// Put on a command parameter: the tags it gives tell the suggestors what the parameter holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public abstract class SuggestorTagAttribute : Attribute
    {
        public abstract IQcSuggestorTag[] GetSuggestorTags();
    }

    public interface IQcSuggestion
    {
        /// <summary>
        /// The text the suggestion completes to.
        /// </summary>
        string FullSignature { get; }
    }

    public class RawSuggestion : IQcSuggestion
    {
        private readonly string _value;
        private readonly bool _singleLiteral;

        /// <summary>
        /// singleLiteral: the value is completed as one argument, quoted if it holds spaces.
        /// </summary>
        public RawSuggestion(string value, bool singleLiteral = false)
        {
            _value = value;
            _singleLiteral = singleLiteral;
        }

        public string FullSignature => _singleLiteral && _value.Contains(' ') ? $"\"{_value}\"" : _value;
    }

    public struct SuggestorOptions
    {
    }

    public class SuggestionContext
    {
        internal SuggestionContext(IQcSuggestorTag[] tags)
        {
            Tags = tags;
        }

        /// <summary>
        /// The tags of the parameter being typed.
        /// </summary>
        internal IQcSuggestorTag[] Tags { get; }

        public bool HasTag<T>() where T : IQcSuggestorTag => Tags.OfType<T>().Any();
    }

    public interface IQcSuggestor
    {
        IEnumerable<IQcSuggestion> GetSuggestions(SuggestionContext context, SuggestorOptions options);
    }

    /// <summary>
    /// A suggestor whose suggestions are made from its items once, on first use, and reused after.
    /// </summary>
    public abstract class BasicCachedQcSuggestor<TItem> : IQcSuggestor
    {
        private List<IQcSuggestion> _cache;

        protected abstract bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options);

        protected abstract IQcSuggestion ItemToSuggestion(TItem item);

        protected abstract IEnumerable<TItem> GetItems(SuggestionContext context, SuggestorOptions options);

        public IEnumerable<IQcSuggestion> GetSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            if (!CanProvideSuggestions(context, options))
            {
                return Enumerable.Empty<IQcSuggestion>();
            }

            _cache ??= GetItems(context, options).Select(ItemToSuggestion).ToList();
            return _cache;
        }
    }

    /// <summary>
    /// The console window. Here it has no window: the host hands it the typed lines.
    /// </summary>
    public class QuantumConsole : MonoBehaviour
    {
        public event Action OnActivate;

        public event Action OnDeactivate;

        /// <summary>
        /// The live console (null once it is destroyed, e.g. by QuantumConsoleDisabler).
        /// </summary>
        internal static QuantumConsole Instance { get; private set; }

        internal bool IsActive { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        internal void Activate()
        {
            if (IsActive)
            {
                return;
            }

            IsActive = true;
            OnActivate?.Invoke();
        }

        internal void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            OnDeactivate?.Invoke();
        }
    }
}

namespace QFSW.QC.Actions
{
    // Imported by src; no type of it is used.
    internal static class NamespacePlaceholder
    {
    }
}

namespace QFSW.QC.Suggestors
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QFSW.QC.Suggestors.Tags
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QFSW.QC.UI
{
    internal static class NamespacePlaceholder
    {
    }
}
