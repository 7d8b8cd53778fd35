/*
 * Applies one god's colours to a list of renderers through material property blocks, so the
 * materials themselves are not edited.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Environment
{
    public class GodColorSetterRenderer : GodColorSetterBase
    {
        [SerializeField] private List<Renderer> _renderers = new List<Renderer>();

        private bool _isRunning => Application.isPlaying;

        public override void UpdateColor(Utils.Gods god)
        {
            foreach (Renderer renderer in _renderers)
            {
                if (renderer == null)
                    continue;

                MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
                // Reading the existing block first keeps values already set on this renderer.
                renderer.GetPropertyBlock(materialPropertyBlock);

                // The sets are applied in list order, so a later set wins when two sets write the
                // same property.
                foreach (GodColorSet t in _godColorSet)
                    materialPropertyBlock = t.SetColorToPropertyBlock(god, materialPropertyBlock);

                renderer.SetPropertyBlock(materialPropertyBlock);
            }
        }
    }
}
