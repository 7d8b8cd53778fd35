using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VotePlayerUI : MonoBehaviour
{
    public Image container;
    public TextMeshProUGUI playerName;
    public Button voteButton;

    private void Awake()
    {
        voteButton.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        container.color = "#D96222".ToColor();
    }
}

public static class StringEx
{
    /// <summary>
    /// Accepts RRGGBB or RRGGBBAA hex, with or without a leading '#'.
    /// </summary>
    public static Color ToColor(this string color)
    {
        //Strips a leading '#' and appends full alpha to 6-digit colors
        if (color.StartsWith("#", StringComparison.InvariantCulture)) { color = color.Substring(1); }
        if (color.Length == 6) { color = color + "FF"; }
 
        // Example: "#D96222" becomes D96222FF, giving R 217/255 ≈ 0.85 and A 1. Non-hex text makes
        // Convert throw FormatException.
        UInt32 number = Convert.ToUInt32(color, 16);
 
        //Some basic bit shifting and division to get RGB and alpha values from the single number
        float R = ((float)((number & 0xFF000000) >> 24)) / 255;
        float G = ((float)((number & 0x00FF0000) >> 16)) / 255;
        float B = ((float)((number & 0x0000FF00) >> 8)) / 255;
        float A = ((float)(number & 0x000000FF)) / 255;
        return new Color(R, G, B, A);
    }
}
