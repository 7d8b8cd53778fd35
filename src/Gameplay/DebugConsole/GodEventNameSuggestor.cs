/*
 * Supplies Quantum Console autocompletion for god event names. A parameter marked with
 * GodEventNameSuggestorAttribute carries the tag, and the suggestor only answers contexts that
 * have that tag. Its suggestions are the asset names of all GodEventConfiguration resources,
 * sorted.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using QFSW.QC;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public class GodEventNameSuggestorTag : IQcSuggestorTag
    {
    }

    public sealed class GodEventNameSuggestorAttribute : SuggestorTagAttribute
    {
        /// <summary>
        /// The tag array is built once per attribute instance and the same array is returned on
        /// every call.
        /// </summary>
        private readonly IQcSuggestorTag[] _tags = { new GodEventNameSuggestorTag() };

        public override IQcSuggestorTag[] GetSuggestorTags() => _tags;
    }

    public class GodEventNameSuggestor : BasicCachedQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            return context.HasTag<GodEventNameSuggestorTag>();
        }

        protected override IQcSuggestion ItemToSuggestion(string item)
        {
            return new RawSuggestion(item);
        }

        protected override IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options)
        {
            // Names come from the resource bank on GameManager.Instance, and OrderBy sorts them
            // with the default, culture-sensitive string comparer.
            return GameManager.Instance.ResourceBank.GetAllResources<GodEventConfiguration>()
                .Select(eventConfig => eventConfig.name)
                .OrderBy(name => name);
        }
    }
}
