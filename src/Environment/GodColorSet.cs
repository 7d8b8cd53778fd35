/*
 * Stores a per-god HDR colour table in an asset and writes one god's colour into a material
 * property block. GodColorSet pairs a table with a list of shader property names.
 * SetColorToPropertyBlock sets every listed property to that god's colour and returns the same
 * block it was given, so several sets can be applied to one block in turn.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using GodspearP.BasicUtilities;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Bralezo.Scripts.Environment
{
    [CreateAssetMenu(fileName = "GodColorSet", menuName = "Bralezo/Misc/God Color Set", order = 3)]
    public class GodColorSetScriptableObject : IdentifiableScriptableObject
    {
        public EnumDictionary<Gods, HDRColor> GodColors = new EnumDictionary<Gods, HDRColor>();

        /// <summary>
        /// Unity calls this when the asset is created or reset in the editor, so every god starts
        /// with an entry set to white.
        /// </summary>
        private void Reset()
        {
            foreach (Gods god in Enum.GetValues(typeof(Gods)))
            {
                GodColors[god] = Color.white;
            }
        }
    }

    [Serializable]
    [MovedFrom(true, "Bralezo.Scripts", null, "GodColorSet")]
    public class GodColorSet
    {
        public GodColorSetScriptableObject GodColorSetScriptableObject;
        public List<string> ShaderPropertiesToAffect;

        public MaterialPropertyBlock SetColorToPropertyBlock(Gods god, MaterialPropertyBlock propertyBlock)
        {
            foreach (string shaderProperty in ShaderPropertiesToAffect)
            {
                propertyBlock.SetColor(shaderProperty, GodColorSetScriptableObject.GodColors[god]);
            }

            return propertyBlock;
        }
    }
}
