/*
 * Sizes this object's Image to the preferred width and height of textChild, so the background fits
 * the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ResizeBackgroundToText : MonoBehaviour
{
    public TextMeshProUGUI textChild;
    Image imageComponent;

    private void Start()
    {
        imageComponent = GetComponent<Image>();
    }

    public void ResizeImage()
    {
        // The Image is fetched here as well because ResizeImage can run before Start has.
        if (imageComponent == null)
        {
            imageComponent = GetComponent<Image>();
        }
        float preferWidth = LayoutUtility.GetPreferredWidth(textChild.rectTransform);
        float preferHeight = LayoutUtility.GetPreferredHeight(textChild.rectTransform);

        imageComponent.rectTransform.sizeDelta = new Vector2(preferWidth, preferHeight);
    }

}
