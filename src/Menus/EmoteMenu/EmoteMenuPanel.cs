/*
 * Runs a radial emote wheel that is open only while its open action is held, and closes when the
 * action is released. On Awake it shuffles the configured emotes and spawns one slice per emote.
 * Each slice gets an equal share of the circle, and its start angle and arc are recorded in
 * SpawnedEmoteSlices. The local player's emote ability is looked up when the local player is
 * assigned, and it decides whether the wheel can open. While open, SetInputVector highlights the
 * slice the vector points at. On close, the first selected slice's emote index goes to the
 * ability; if no slice is selected, the ability's input is reset.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.CharacterController.Abilities.Emote;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Bralezo.Scripts.Menus.EmoteMenu
{
    public class EmoteMenuPanel : BaseUIPanel
    {
        [SerializeField] private float _angularPaddingBetweenSlices = 5f;
        [SerializeField] private InputActionReference _emoteMenuOpenInput;
        [SerializeField] private RectTransform _emoteSliceSpawnParent;
        [SerializeField] private EmoteSlice _emoteSlicePrefab;
        [SerializeField] private EmoteConfig[] _emotesOnWheel;
        
        private ActorEmoteAbility _localPlayerEmoteAbility;
        
        internal RectTransform EmoteSliceSpawnParent => _emoteSliceSpawnParent;
        /// <summary>
        /// The emote ability stays null until LocalPlayerAssigned fires, so the wheel cannot open
        /// before a local player with an ActorEmoteAbility exists, or while that ability disallows
        /// emoting.
        /// </summary>
        protected override bool CanBeOpened => SingletonMonoBehaviour<GameManager>.HasInstance && GameManager.Players.LocalPlayer != null && _localPlayerEmoteAbility != null && _localPlayerEmoteAbility.AllowedToEmote;
        
        /// <summary>
        /// Holds one entry per spawned slice, in wheel order; OpenSlices, CloseSlices and
        /// SetInputVector all iterate this list.
        /// </summary>
        public readonly List<SpawnedEmoteSliceData> SpawnedEmoteSlices = new();

        protected override void Awake()
        {
            base.Awake();
            GameManager.Players.LocalPlayerAssigned += Players_LocalPlayerAssigned;
            // The shuffle runs before spawning, so slice index i receives the i-th emote of the
            // shuffled array.
            RandomizeEmoteWheelOrder();

            for (int i = 0; i < _emotesOnWheel.Length; i++)
            {
                SpawnSlice(i);
            }
        }

        private void RandomizeEmoteWheelOrder()
        {
            if (_emotesOnWheel == null || _emotesOnWheel.Length <= 1)
            {
                return;
            }

            // This is a Fisher–Yates shuffle: walking down from the last index, each element swaps
            // with a random one at or below it. The integer Random.Range excludes its max, so i +
            // 1 lets an element stay in place.
            for (var i = _emotesOnWheel.Length - 1; i > 0; i--)
            {
                var swapIndex = Random.Range(0, i + 1);
                (_emotesOnWheel[i], _emotesOnWheel[swapIndex]) = (_emotesOnWheel[swapIndex], _emotesOnWheel[i]);
            }
        }

        private void SpawnSlice(int sliceIndex)
        {
            EmoteSlice slice = Instantiate(_emoteSlicePrefab, _emoteSliceSpawnParent);
            slice.SetEmote(_emotesOnWheel[sliceIndex]);

            // For example, 8 emotes with 5 degrees of padding give 45-degree slices, and slice 2
            // starts at 90. It is drawn 40 degrees wide, while its data record keeps the unpadded
            // 45.
            float sliceSizeAngle = 360f / _emotesOnWheel.Length;
            float startAngle = sliceSizeAngle * sliceIndex;
            float angularSize = sliceSizeAngle - _angularPaddingBetweenSlices;
            slice.SetTransform(startAngle, angularSize);
            
            SpawnedEmoteSlices.Add(new SpawnedEmoteSliceData(slice, startAngle, sliceSizeAngle));
        }

        private void OnDestroy()
        {
            if (SingletonMonoBehaviour<GameManager>.HasInstance)
            {
                // The unsubscribe is guarded because the GameManager singleton may already be gone
                // when this panel is destroyed.
                GameManager.Players.LocalPlayerAssigned -= Players_LocalPlayerAssigned;
            }
        }

        private void Players_LocalPlayerAssigned(CharacterController.PlayerActor player)
        {
            // If no ability matches, the error path disables this component, which stops Update
            // polling and, through OnDisable, disables the open action.
            _localPlayerEmoteAbility = player.Abilities.FirstOrDefault(x => x is ActorEmoteAbility) as ActorEmoteAbility;
            if (_localPlayerEmoteAbility == null)
            {
                Debug.LogError("Local player does not have an ActorEmoteAbility component.");
                enabled = false;
                return;
            }
        }

        private void OnEnable()
        {
            _emoteMenuOpenInput.action.Enable();
        }

        private void OnDisable()
        {
            _emoteMenuOpenInput.action.Disable();
        }

        private void Update()
        {
            // The action is polled every frame, which makes this a hold-to-open menu; releasing it
            // calls Close, and that is where the emote choice is committed.
            if (_emoteMenuOpenInput.action.IsPressed())
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        protected override void WasOpened(bool isSilent)
        {
            base.WasOpened(isSilent);
            // This gameObject is the same argument WasClosed passes to re-enable controls and
            // relock the cursor.
            GameManager.Input.DisableCharacterControls(gameObject);
            GameManager.Input.UnlockCursor(gameObject);
            _emoteMenuOpenInput.action.Enable();
            OpenSlices();
        }

        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent);
            GameManager.Input.EnableCharacterControls(gameObject);
            GameManager.Input.LockCursor(gameObject);
            CloseSlices();
        }

        private void OpenSlices()
        {
            // The stagger order is rotated by a random offset: with 4 slices and a start of 2, the
            // delay indices are 2, 3, 0 and 1.
            int randomStartingIndex = Random.Range(0, SpawnedEmoteSlices.Count);
            for (var i = 0; i < SpawnedEmoteSlices.Count; i++)
            {
                SpawnedEmoteSlices[i].Slice.Appear((randomStartingIndex + i) % SpawnedEmoteSlices.Count);
            }
        }

        private void CloseSlices()
        {
            int randomStartingIndex = Random.Range(0, SpawnedEmoteSlices.Count);
            bool foundSelected = false;
            
            for (var i = 0; i < SpawnedEmoteSlices.Count; i++)
            {
                var slice = SpawnedEmoteSlices[i].Slice;
                slice.Disappear((randomStartingIndex + i) % SpawnedEmoteSlices.Count);
                
                // Every slice is told to disappear before this check, so non-selected slices still
                // close; only the first selected one commits its emote.
                if(foundSelected || !slice.IsSelected)
                    continue;
                
                foundSelected = true;
                _localPlayerEmoteAbility.SetEmoteInput(slice.Config.EmoteIndex);
            }
            
            // When nothing was selected on release, the ability's emote input is reset instead of
            // set.
            if(!foundSelected)
                _localPlayerEmoteAbility.ResetEmoteInput();
        }

        /// <summary>
        /// Input is ignored while closed. Slices the vector points at are selected, and every other
        /// slice is deselected with its animation.
        /// </summary>
        public void SetInputVector(Vector2 vector)
        {
            if (!IsOpen)
            {
                return;
            }
            foreach (var sliceData in SpawnedEmoteSlices)
            {
                if (sliceData.IsVectorPointingToSlice(vector))
                {
                    sliceData.Slice.Select();
                    continue;
                }

                sliceData.Slice.Deselect(false);
            }
        }
    }
}
