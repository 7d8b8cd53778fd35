/*
 * Marking a parameter with [NetworkedEventNameSuggestor] tags it so that
 * NetworkedEventNameSuggestor offers completions for it. The suggestor lists every
 * NetworkedEventConfig in the ResourceBank by key, falling back to the asset name, sorted
 * alphabetically.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Utils;
using QFSW.QC;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    #region NETWORK EVENT NAME SUGGESTOR

    public class NetworkedEventNameSuggestorTag : IQcSuggestorTag
    {
    }

    public sealed class NetworkedEventNameSuggestorAttribute : SuggestorTagAttribute
    {
        /// <summary>
        /// Each attribute instance hands out the same tag array on every call.
        /// </summary>
        private readonly IQcSuggestorTag[] _tags = { new NetworkedEventNameSuggestorTag() };

        public override IQcSuggestorTag[] GetSuggestorTags()
        {
            return _tags;
        }
    }

    public class NetworkedEventNameSuggestor : BasicCachedQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            // Only parameters carrying this tag get event names, so other parameters are
            // unaffected.
            return context.HasTag<NetworkedEventNameSuggestorTag>();
        }

        protected override IQcSuggestion ItemToSuggestion(string item)
        {
            return new RawSuggestion(item);
        }

        protected override IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options)
        {
            return SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetAllResources<NetworkedEventConfig>()
                .Select(eventConfig => string.IsNullOrWhiteSpace(eventConfig.Key) ? eventConfig.name : eventConfig.Key)
                .OrderBy(name => name);
        }
    }

    #endregion
}
