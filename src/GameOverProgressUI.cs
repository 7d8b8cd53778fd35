/*
 * Shows a game-over summary for the god with the most completed rituals: its ritual progress, a
 * count line, its icon and a tinted failure text. Awake finds any scene references left unassigned
 * by convention: the first child HorizontalLayoutGroup, that group's last child as the icon, and
 * text components chosen by how their text begins. OnEnable listens for GodProgressUpdatedEvent
 * and refreshes at once, and OnDisable stops listening, so the summary only updates while it is
 * shown. All drawing goes through the base RitualProgressUI helpers.
 */
using GodspearP.BasicUtilities;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Rituals.Analytics;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts
{
    public class GameOverProgressUI : RitualProgressUI
    {
        [SerializeField]
        private string _ritualCountTextPrefix = "Rituals completed:";
        [SerializeField]
        private string _summoningFailedTextPrefix = "Summoning Failed";
        [SerializeField]
        private EnumDictionary<Gods, Sprite> _godIconsByGod = new EnumDictionary<Gods, Sprite>();
        [SerializeField]
        private Image _bestServedGodIcon;
        [SerializeField]
        private HorizontalLayoutGroup _ritualProgressLayoutGroup;
        
        private TMP_Text _summoningFailedText;

        private void Awake()
        {
            if (_ritualProgressLayoutGroup == null) {
                _ritualProgressLayoutGroup = GetComponentInChildren<HorizontalLayoutGroup>(true);
            }

            // With no icon assigned, the last child of the layout group is used as the icon image;
            // the childCount check keeps GetChild from being called with -1 on an empty group.
            if (_bestServedGodIcon == null && _ritualProgressLayoutGroup != null && _ritualProgressLayoutGroup.transform.childCount > 0) {
                Transform lastChild = _ritualProgressLayoutGroup.transform.GetChild(_ritualProgressLayoutGroup.transform.childCount - 1);
                _bestServedGodIcon = lastChild.GetComponent<Image>();
            }

            if (_ritualProgressLayoutGroup != null) {
                PopulateRitualCounterElementsFromChildren(
                    _ritualProgressLayoutGroup.transform,
                    _bestServedGodIcon?.GetComponent<RitualRoomRitualCounterElement>());
            }

            // Texts are matched by their starting text, including inactive children, and a text
            // that starts with both prefixes gets both roles; the case-sensitive match means later
            // rewritten count text no longer matches.
            TMP_Text[] textComponents = GetComponentsInChildren<TMP_Text>(true);
            foreach (TMP_Text textComponent in textComponents) {
                if (textComponent.text.StartsWith(_ritualCountTextPrefix)) {
                    SetRitualCountTextComponent(textComponent);
                }

                if (textComponent.text.StartsWith(_summoningFailedTextPrefix)) {
                    _summoningFailedText = textComponent;
                }
            }
        }

        private void OnEnable() {
            GameEvent.AddListener<GodProgressUpdatedEvent>(OnGodProgressUpdated);
            RefreshProgress();
        }

        private void OnDisable() {
            GameEvent.RemoveListener<GodProgressUpdatedEvent>(OnGodProgressUpdated);
        }

        private void OnGodProgressUpdated(GodProgressUpdatedEvent e)
        {
            RefreshProgress();
        }

        private void RefreshProgress()
        {
            if (GameManager.God == null) { return; }

            Gods bestServedGod = Gods.None;
            GodProgress bestGodProgress = null;

            foreach (var god in GodUtils.PossibleGods) {
                GodProgress godProgress = GameManager.God.GetGodProgress(god);
                // The first god is always taken because bestGodProgress starts null, and strict
                // greater-than keeps the earlier god on a tie, so completed counts 2, 3, 3 pick
                // the second god.
                if (bestGodProgress == null || godProgress.RitualsCompleted > bestGodProgress.RitualsCompleted) {
                    bestServedGod = god;
                    bestGodProgress = godProgress;
                }
            }

            // Stays null when PossibleGods yields no god, and then the panel is left exactly as it
            // was.
            if (bestGodProgress != null) {
                ShowRitualProgress(bestServedGod, bestGodProgress);
                SetRitualCountText(
                    $"Rituals Completed for the {GetGodDisplayName(bestServedGod)} ({bestGodProgress.RitualsCompleted}/{bestGodProgress.TotalRitualsToComplete})");
                // Icon and colour change only when their target exists and a value is configured
                // for this god; otherwise the previous sprite or colour stays.
                if (_bestServedGodIcon != null && _godIconsByGod.TryGetValue(bestServedGod, out Sprite sprite)) {
                    _bestServedGodIcon.sprite = sprite;
                }
                if (_summoningFailedText != null && TryGetRitualProgressColor(bestServedGod, out Color color)) {
                    _summoningFailedText.color = color;
                }
            }
        }

        /// <summary>
        /// Three gods get spaced display names; every other value, None included, falls back to the
        /// enum member name.
        /// </summary>
        private static string GetGodDisplayName(Gods god)
        {
            switch (god)
            {
                case Gods.AllSeeingRibEye:
                    return "All-seeing Ribeye";
                case Gods.GoldenFreye:
                    return "Golden Freye";
                case Gods.GourdOnRamsEye:
                    return "Gourdon Ramseye";
                default:
                    return god.ToString();
            }
        }
    }
}
