/*
 * Every frame, writes _alphaValue to the renderer's _GeneralAlpha through a property block, which
 * changes only this renderer without creating a material instance.
 */
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
	public class TrailerWindowFaderScript : MonoBehaviour
	{
	   [SerializeField] private MeshRenderer _meshRenderer;
	   [SerializeField] private float _alphaValue = 0.5f;

	   // Update is called once per frame
	   void Update()
	   {
	       SetAlpha(_alphaValue);
	   }

	   private void SetAlpha(float alphaValue)
	   {
	       MaterialPropertyBlock block = new MaterialPropertyBlock();
	       // The current block is read first, so other overrides already set on this renderer are
	       // kept.
	       _meshRenderer.GetPropertyBlock(block);

	       block.SetFloat("_GeneralAlpha", alphaValue);

	       _meshRenderer.SetPropertyBlock(block);
	   }
	}
}
