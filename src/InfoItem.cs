/*
 * Shows a message, using empty text for null, and destroys it after the given seconds.
 */
using TMPro;
using UnityEngine;

public class InfoItem : MonoBehaviour
{
    public void Init(string text, int time)
    {
        GetComponent<TextMeshProUGUI>().text = text ?? "";
        Destroy(gameObject, time);
    }
}
