/*
 * Holds a player's outfit colours in a networked property and paints them onto the character's
 * renderers. The state authority picks an outfit index in one of three ways: directly with
 * ApplyColors, by stepping through the collection via an RPC any peer may send, or by looking up
 * an outfit. LoadColorData copies that entry's four colours into the networked Color.
 * OnColorChanged runs at spawn and when Color changes. It sets the main shader colour on mapped
 * material slots of renderers found by name under the parent actor.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Attributes;
using Bralezo.Scripts.Utils.Extensions;
using Opsive.Shared.Utility;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
    public partial class PlayerCustomizationControls : ActorNetworkComponent
    {
        [Networked, OnChangedRender(nameof(OnColorChanged))] public PlayerOutfitData Color { get; set; }
        /// <summary>
        /// Resolved once for all instances so each SetColor call uses the integer ID instead of a
        /// string lookup.
        /// </summary>
        private static readonly int MainColorId = Shader.PropertyToID("_Main_Color");
        /// <summary>
        /// -1 means no outfit chosen yet; the first step to the next outfit turns it into 0.
        /// </summary>
        private int _currentColorId = -1;
        
        [SerializeField] private PlayerOutfitsCollection _colors;
        
        /// <summary>
        /// Each customization type maps to renderer-name and material-index pairs that receive that
        /// type's colour.
        /// </summary>
        [SerializeField] private SerializableDictionary<CustomizationType, List<MaterialToCustomizeEntry>> _customizationMap;

        public int CurrentColorId => _currentColorId;

        public override void Spawned()
        {
            // Paints whatever Color holds at spawn, so a copy that spawns late still shows the
            // current outfit.
            OnColorChanged();
        }

        public void ApplyColors(int colorId)
        {
            // Only the state authority writes the index and the networked Color; unlike
            // ApplyOutfit, this does not call OnColorChanged itself.
            if(!HasStateAuthority)
                return;
            
            _currentColorId = colorId;
            LoadColorData();
        }

        public void SelectNextOutfit()
        {
            RPC_SelectNextOutfit();
        }

        /// <summary>
        /// The authority steps to the next outfit of the collection, wrapping after the last, and
        /// writes and shows its colours as ApplyOutfit does.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_SelectNextOutfit()
        {
            // Wraps with modulo: with 4 outfits, index 3 becomes 0, and the starting -1 becomes 0.
            _currentColorId = (_currentColorId + 1) % _colors.Colors.Count;
            LoadColorData();
            OnColorChanged();
        }

        public void ApplyOutfit(PlayerOutfit playerOutfit)
        {
            // The outfit's position in the collection becomes the current index.
            _currentColorId = _colors.Colors.ToList().IndexOf(playerOutfit);
            LoadColorData();
            OnColorChanged();
        }
        
        private void LoadColorData()
        {
            var color = _colors[_currentColorId];

            Color = new PlayerOutfitData
            {
                RobeColor = color.RobeColor,
                PrimaryColor = color.PrimaryColor,
                AccentColor = color.AccentColor,
                SkinColor = color.SkinColor,
            };
        }

        private void OnColorChanged()
        {
            // Searches from the parent ActorController down and includes inactive children, so
            // renderers switched off right now still get coloured.
            var renderers = GetComponentInParent<CharacterController.ActorController>(true)
                                          .GetComponentsInChildren<Renderer>(true);
            
            foreach (var mapping in _customizationMap)
            {
                // A type with no matching case falls back to white.
                var color = mapping.Key switch
                {
                    CustomizationType.Robe => Color.RobeColor,
                    CustomizationType.Primary => Color.PrimaryColor,
                    CustomizationType.Accent => Color.AccentColor,
                    CustomizationType.Skin => Color.SkinColor,
                    _ => UnityEngine.Color.white
                };
                
                foreach (var customization in mapping.Value)
                {
                    // Every renderer whose name matches is painted, so renderers sharing a name
                    // all take the colour.
                    foreach (var renderer in renderers.Where(r => r.name == customization.RendererName))
                    {
                        // Renderer.materials returns per-renderer material instances, so only this
                        // character changes, not the shared material asset.
                        renderer.materials[customization.MaterialIndex].SetColor(MainColorId, color);
                    }
                }
            }
        }
    }
}
