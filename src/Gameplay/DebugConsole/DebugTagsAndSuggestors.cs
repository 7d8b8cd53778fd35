/*
 * Marking a parameter with [ItemNameSuggestor] attaches an ItemNameSuggestorTag. Quantum Console
 * then asks ItemNameSuggestor, which only answers when that tag is present, offering each ItemData
 * asset name from the ResourceBank as plain text.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils;
using QFSW.QC;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    #region ITEM SUGGESTOR

    public class ItemNameSuggestorTag : IQcSuggestorTag
    {
    }

    public sealed class ItemNameSuggestorAttribute : SuggestorTagAttribute
    {
        /// <summary>
        /// Each attribute instance hands out the same tag array on every call.
        /// </summary>
        private readonly IQcSuggestorTag[] _tags = { new ItemNameSuggestorTag() };

        public override IQcSuggestorTag[] GetSuggestorTags()
        {
            return _tags;
        }
    }

    public class ItemNameSuggestor : BasicCachedQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            return context.HasTag<ItemNameSuggestorTag>();
        }

        protected override IQcSuggestion ItemToSuggestion(string item)
        {
            return new RawSuggestion(item);
        }

        protected override IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options)
        {
            // Names come back in ResourceBank order, unsorted.
            return SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetAllResources<ItemData>()
                .Select(x => x.name);
        }
    }

    #endregion
}
