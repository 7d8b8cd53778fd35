/*
 * A ScriptableObject asset holding one color that UI code applies on request: each setter copies
 * the stored color onto the TMP text, Image, outline filter or fill filter it is given, and some
 * of them replace alpha with a fixed value. WithAlpha changes a copy, because Color is a struct,
 * so the stored color itself never changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ChocDino.UIFX;

namespace Bralezo.Scripts.Theme
{
    [CreateAssetMenu(menuName = "Bralezo/Theme/Color Value", order = 1003)]
    public class ColorValue : ScriptableObject
    {
        [SerializeField] private string DeveloperDescription;

        [Space] [ColorUsage(true)] public Color Color = Color.black;

        public void SetTextColor(TMP_Text text)
        {
            text.color = Color;
        }
        
        public void SetTextColor10(TMP_Text text)
        {
            // Alpha is replaced, not scaled: a stored alpha of 0.8 still comes out as 0.1.
            text.color = WithAlpha(Color, 0.1f);
        }
        
        public void SetTextColor50(TMP_Text text)
        {
            text.color = WithAlpha(Color, 0.5f);
        }

        private Color WithAlpha(Color color, float alpha)
        {
	        color.a = alpha;
            return color;
        }
        
        /// <summary>
        /// The shader property ID is looked up once, when the type is first used, and reused on
        /// every call.
        /// </summary>
        private static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
        
        /// <summary>
        /// Multiplying by 0.25 scales all four channels, alpha included, so opaque white (1, 1, 1,
        /// 1) becomes (0.25, 0.25, 0.25, 0.25).
        /// </summary>
        public void SetOutlineColor(TMP_Text text)
        {
	        if (!Application.isPlaying)
	        {
		        // Avoid modifying the shared material instance
		        return;
	        }
	        // The font material getter creates this text's own material copy once and reuses it,
	        // so the outline change stays on this text.
	        // Outline dim
	        text.fontMaterial.SetColor(OutlineColor, Color * 0.25f);
        }

        public void SetOutlineColor(OutlineFilter outlineFilter)
        {
	        outlineFilter.Color = Color;
        }

        public void SetFillColorFilterColorB(FillColorFilter filter)
        {
	        filter.ColorB = Color;
        }
        
        public void SetColor(Image image)
        {
            image.color = Color;
        }
        
        public void SetColor90(Image image)
        {
	        SetColor(image, 0.9f);
        }
        
        public void SetColor10(Image image)
        {
	        SetColor(image, 0.1f);
        }

        public void SetColor50(Image image)
        {
	        SetColor(image, 0.5f);
        }

        /// <summary>
        /// This is the shared path for the fixed-alpha Image setters; the 90, 10 and 50 variants
        /// only pass their fraction here.
        /// </summary>
        public void SetColor(Image image, float alpha)
        {
	        image.color = WithAlpha(Color, alpha);
        }

        public string ToHtmlStringRGB()
        {
            // Returns six hex digits with no leading hash and no alpha; for example, pure red
            // gives FF0000.
            return ColorUtility.ToHtmlStringRGB(Color);
        }
    }
}
