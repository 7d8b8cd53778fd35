/*
 * Drives the local player's suspicion HUD: an equipped-item icon, plus a border overlay on a
 * shared material whose four sides light up toward NPCs that are watching. Nothing runs until
 * OnLocalPlayerAssigned caches the player's SuspiciousActor and enables the component. Each
 * LateUpdate refreshes the item icon. If GameManager reports observers for the player, it then
 * scans all NPC actors for those whose suspicion target is this player, maps each to a side and an
 * intensity, and shows or hides the overlay to match.
 */
using UnityEngine;
using UnityEngine.UI;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Theme;
using Bralezo.Scripts.Utils.Extensions;

namespace Bralezo.Scripts.Gameplay.LocalPlayer.UI
{
    public class SuspicionOverlay : LocalPlayerMonoBehaviour
    {
        [SerializeField] private Material _overlayMaterial;
        [SerializeField] private Image _suspicionStateIcon;
        [SerializeField] private Image _equippedItemIcon;
        [SerializeField] private Color _possiblySuspiciousColor;
        [SerializeField] private Sprite _possiblySuspiciousIcon;
        [SerializeField] private Color _activelySuspiciousColor;
        [SerializeField] private Sprite _activelySuspiciousIcon;
        [SerializeField] private float _possiblySuspiciousBorderSize = 0.01f;
        [SerializeField] private float _activelySuspiciousBorderSize = 0.01f;
        
        private SuspiciousActor _localSuspiciousActor;
        /// <summary>
        /// Raw target intensity per side for the current frame, indexed by LookDirection and
        /// rebuilt from zero on each scan.
        /// </summary>
        private readonly float[] _intensityByDirection = new float[4];
        /// <summary>
        /// Smoothed copy of _intensityByDirection, carried over between frames so the sides fade
        /// instead of snapping.
        /// </summary>
        private readonly float[] _currentIntensityByDirection = new float[4];
        /// <summary>
        /// State handler on the item icon, switched by whether the item is suspicious to customers.
        /// </summary>
        private UiStateHandler _suspiciousIcon;

        private static readonly int IsActive = Shader.PropertyToID("_Is_Active");
        private static readonly int BorderColor = Shader.PropertyToID("_Color");
        private static readonly int BorderSize = Shader.PropertyToID("_Border_Size");
        
        /// <summary>
        /// Order must match LookDirection: Front lights _Top_Active, Right lights _Right_Active,
        /// Back lights _Bottom_Active, Left lights _Left_Active.
        /// </summary>
        private static readonly int[] DirectionIndicators = 
        {
            Shader.PropertyToID("_Top_Active"),
            Shader.PropertyToID("_Right_Active"),
            Shader.PropertyToID("_Bottom_Active"),
            Shader.PropertyToID("_Left_Active")
        };
        
        protected override void OnLocalPlayerAssigned()
        {
            _localSuspiciousActor = LocalPlayer.SuspiciousActor;
            _suspiciousIcon = _equippedItemIcon.GetComponent<UiStateHandler>();

            // LateUpdate starts working only once the player and its suspicious actor are known.
            enabled = true;
        }
        
        private void LateUpdate()
        {
            if (LocalPlayer == null)
                return;
            
            var playerInventory = LocalPlayer.Inventory;
            // Passing null hides the item icon.
            SetItemIcon(playerInventory.IsHoldingItem ? playerInventory.HeldItem.Data : null);
            
            if (GameManager.SuspiciousObjects.TryGetObservers(_localSuspiciousActor, out var observers))
            {
                // The overlay shows only if some NPC currently targets this player, even when
                // observers were reported.
                var isBeingObserved = UpdateDetectionIndicators();

                if (isBeingObserved)
                {
                    ShowOverlay(_activelySuspiciousColor, _activelySuspiciousIcon, _activelySuspiciousBorderSize);
                }
                
                else
                {
                    HideOverlay();
                }
            }
            
            else
            {
                HideOverlay();
            }
                
        }

        private bool UpdateDetectionIndicators()
        {
            var isBeingTracked = false;
            
            for (var i = 0; i < _intensityByDirection.Length; i++)
            {
                _intensityByDirection[i] = 0f;
            }

            // Directions are measured from the player's look origin transform, so they turn with
            // it.
            var localHead = LocalPlayer.LookAt.LookOrigin;
            foreach (var npc in GameManager.NpcActors.Actors)
            {
                if (npc.Suspicion.SuspiciousObject == _localSuspiciousActor)
                {
                    LookDirection direction = GetDirectionRelativeToPlayer(localHead, npc.transform.position);
                    float distance = npc.Suspicion.GetNormalizedDetectionDistance(npc.Suspicion.SuspiciousObject);
            
                    // Intensity falls as the normalized detection distance rises, e.g. 0.25 gives
                    // 0.75; a later NPC on the same side overwrites an earlier one's value.
                    _intensityByDirection[(int)direction] = 1f - distance;
                    isBeingTracked = true;
                }
            }

            for (var i = 0; i < _intensityByDirection.Length; i++)
            {
                // Moves each side by at most 2 units per second, so a full fade between 0 and 1
                // takes half a second.
                _currentIntensityByDirection[i] = Mathf.MoveTowards(_currentIntensityByDirection[i], _intensityByDirection[i], 2f * Time.deltaTime);
                _overlayMaterial.SetFloat(DirectionIndicators[i], _currentIntensityByDirection[i]);
            }

            return isBeingTracked;
        }

        private LookDirection GetDirectionRelativeToPlayer(Transform player, Vector3 npcPosition)
        {
            var toNpc = npcPosition - player.position;
            // Height is ignored, so an NPC above or below still maps to a horizontal side.
            toNpc.y = 0f;

            if (toNpc.sqrMagnitude < 0.0001f)
            {
                // An NPC almost exactly at the player's position has no usable direction and
                // counts as in front.
                return LookDirection.Front;
            }

            // In local space the larger of |z| and |x| picks the axis, with ties going to
            // front/back; e.g. local (0.8, 0, 0.6) gives Right and (0.6, 0, -0.6) gives Back.
            var localDirection = player.InverseTransformDirection(toNpc.normalized);

            // forward vs left/right for horizontal detection
            if (Mathf.Abs(localDirection.z) >= Mathf.Abs(localDirection.x))
                return localDirection.z >= 0f ? LookDirection.Front : LookDirection.Back;

            return localDirection.x >= 0f ? LookDirection.Right : LookDirection.Left;
        }

        private void SetItemIcon(ItemData itemData)
        {
            if (itemData == null || itemData.Icon == null)
            {
                _equippedItemIcon.gameObject.SetActive(false);
                return;
            }
            
            _equippedItemIcon.gameObject.SetActive(true);
            _equippedItemIcon.sprite = itemData.Icon;
            // Uses the Customer profile group; a missing profile counts as not suspicious.
            _suspiciousIcon.ApplyState(itemData.ItemSuspicionProfile.GetSuspicionProfile(SuspicionProfileGroup.Customer)?.IsSuspicious == true);
        }

        /// <summary>
        /// Switches the border on with the given color and size and hides the state icon.
        /// </summary>
        private void ShowOverlay(Color color, Sprite icon, float borderSize)
        {
            _overlayMaterial.SetInt(IsActive, 1);
            _overlayMaterial.SetColor(BorderColor, color);
            _overlayMaterial.SetFloat(BorderSize, borderSize);
            _suspicionStateIcon.gameObject.SetActive(false);
        }

        private void HideOverlay()
        {
            _overlayMaterial.SetInt(IsActive, 0);
            _suspicionStateIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// The values double as indices into the intensity arrays and DirectionIndicators.
        /// </summary>
        private enum LookDirection
        {
            Front,
            Right,
            Back,
            Left
        }
    }
}
