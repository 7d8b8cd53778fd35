/*
 * Builds an on-screen IMGUI panel that drives a FantasyVolume taken from the assigned
 * VolumeProfile. Awake groups the serialized Profile assets into catalogues keyed by the name text
 * before the first underscore. For each catalogue it keeps a toggle flag and a remembered slider
 * index in two lists, read by the same position as catalogue.Keys. Start and the RESET button call
 * ResetEffect, which selects the first profile of the first catalogue. Each OnGUI pass draws the
 * intensity slider and one row per catalogue, and writes the chosen Profile into volume.profile
 * whenever a slider or the active catalogue changes.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;

using System;
using System.Collections.Generic;

namespace FronkonGames.LUTs.Fantasy
{
  /// <summary>
  /// Demo script.
  /// </summary>
  public class FantasyDemo : MonoBehaviour
  {
    [Header("This code is only for the demo, not for production environments.")]
    [Space(20f)]
    [SerializeField]
    private VolumeProfile volumeProfile;
    /// <summary>
    /// Every profile name must contain an underscore, because Awake cuts it at the first one;
    /// without one, IndexOf returns -1 and Substring throws, ending Awake.
    /// </summary>
    [SerializeField]
    private Profile[] profiles;
    
    // Profiles organized by catalogues.
    private readonly Dictionary<string, List<Profile>> catalogue = new Dictionary<string, List<Profile>>();
    // If a catalogue is enable or disabled.
    private readonly List<bool> catalogueEnable = new List<bool>();
    // Profiles indexes for each catalogue.
    private readonly List<int> profilesIndex = new List<int>();

    // Effect volume.
    private FantasyVolume volume;

    // GUI.
    private GUIStyle styleTitle, styleLabel, styleButton;
    
    // Current catalogue selected index.
    private int currentCatalogueIndex;
    // Current profile selected index.
    private int currentProfileIndex;
    
    // Reset all values to defaults.
    private void ResetEffect()
    {
      // volume is used without a check; this method is reached only from Start and the RESET
      // button, which run only while Awake left the component enabled.
      volume.Reset();

      // Reset all profile indexes to 0.
      currentCatalogueIndex = currentProfileIndex = 0;
      // Only the first catalogue's toggle ends up on, matching currentCatalogueIndex of 0.
      for (int i = 0; i < catalogueEnable.Count; i++)
      {
        catalogueEnable[i] = i == currentCatalogueIndex;
      }

      for (int i = 0; i < profilesIndex.Count; i++)
      {
        profilesIndex[i] = 0;
      }

      // Apply the first profile of the first catalogue, when there is one.
      if (catalogue.Count > 0)
      {
        volume.profile.value = catalogue[catalogue.Keys.ElementAt(currentCatalogueIndex)][currentProfileIndex];
      }
    }

    private void Awake()
    {
      // GUI.skin may only be read during GUI calls, so the styles are built lazily in OnGUI, and
      // null marks them as not yet built.
      styleTitle = styleLabel = null;
      styleButton = null;

      if (!Fantasy.IsInRenderFeatures())
      {
        Debug.LogWarning("Effect 'Fantasy' not found. You must add it as a Render Feature.");
      }

      // Fill catalogues, profiles and indexes.
      for (int i = 0; i < profiles.Length; i++)
      {
        // Look for the name up to the first _ character.
        string catalogueName = profiles[i].name.Substring(0, profiles[i].name.IndexOf("_"));
        // For example, names Warm_A, Warm_B and Cold_A give the catalogues Warm (two profiles) and
        // Cold (one), with toggles [true, false] and indexes [0, 0].
        if (catalogue.ContainsKey(catalogueName) == true)
        {
          // Catalogue already exists, just add the profile.
          catalogue[catalogueName].Add(profiles[i]);
        }
        else
        {
          // Catalogue don't exists, add it and the profile.
          catalogue.Add(catalogueName, new List<Profile>() { profiles[i] });

          // This is true only for the first catalogue created, so exactly one toggle starts on.
          catalogueEnable.Add(catalogueEnable.Count == 0);

          // The profile index for this catalog will be 0, that is, the first profile of the catalog.
          profilesIndex.Add(0);
        }
      }

      // volume stays null when no profile is assigned or the profile holds no FantasyVolume.
      volume = volumeProfile != null && volumeProfile.TryGet(out FantasyVolume effect) ? effect : null;
      // Turning the component off keeps Unity from calling Start and OnGUI, which both use volume
      // unguarded.
      enabled = Fantasy.IsInRenderFeatures() == true && volume != null;
    }

    private void Start()
    {
      // First profile of the first catalogue by default.
      ResetEffect();
    }

    private void OnGUI()
    {
      if (styleTitle == null)
      {
        styleTitle = new GUIStyle(GUI.skin.label)
        {
          alignment = TextAnchor.MiddleRight,
          fontSize = 26,
          fontStyle = FontStyle.Bold,
        };
      }

      if (styleLabel == null)
      {
        styleLabel = new GUIStyle(GUI.skin.label)
        {
          alignment = TextAnchor.MiddleLeft,
          fontSize = 20,
        };
      }
      
      if (styleButton == null)
      {
        styleButton = new GUIStyle(GUI.skin.button)
        {
          fontSize = 20,
        };
      }
      
      // Every Begin needs its matching End. The trailing FlexibleSpace pushes the 400-pixel panel
      // to the left edge.
      GUILayout.BeginHorizontal();

      GUILayout.BeginVertical("box", GUILayout.Width(400f), GUILayout.Height(Screen.height));
      GUILayout.Space(10f);
      GUILayout.Label($"FANTASY DEMO", styleTitle);
      GUILayout.Space(10f);
      
      volume.intensity.value = SliderField("Intensity", volume.intensity.value, 0f, 1f);

      if (catalogue.Keys.Count > 0)
      {
        // Select current profile of current catalog.
        for (int i = 0; i < catalogue.Keys.Count; i++)
        {
          GUILayout.BeginHorizontal();

          // Catalogue enable or disable.
          catalogueEnable[i] = GUILayout.Toggle(catalogueEnable[i], string.Empty, GUILayout.Width(16f));

          // Catalogue name.
          GUILayout.Label(catalogue.Keys.ElementAt(i), styleLabel, GUILayout.Width(150f));

          // Enable only the slider of the current catalog.
          GUI.enabled = i == currentCatalogueIndex;
          // Disabled sliders cannot change, so only the current catalogue's row reaches the branch
          // below, which is why it looks up currentCatalogueIndex instead of i. The float is
          // truncated: with five profiles the range is 0 to 4, and 2.7 selects index 2.
          int newProfileIndex = (int)GUILayout.HorizontalSlider(profilesIndex[i], 0f, catalogue[catalogue.Keys.ElementAt(i)].Count - 1, GUILayout.Width(234f));
          if (newProfileIndex != profilesIndex[i])
          {
            // The user has changed the profile using the slider.
            profilesIndex[i] = currentProfileIndex = newProfileIndex;
            volume.profile.value = catalogue[catalogue.Keys.ElementAt(currentCatalogueIndex)][currentProfileIndex];
          }

          // GUI.enabled is global, so it is restored before the next row and the buttons.
          GUI.enabled = true;
          GUILayout.EndHorizontal();
        }

        // This loop runs after all the toggles are drawn, so a box ticked this frame is seen here.
        // The first ticked catalogue other than the current one becomes current.
        for (int i = 0; i < catalogue.Keys.Count; i++)
        {
          // The user switched between catalogues.
          if (catalogueEnable[i] == true && currentCatalogueIndex != i)
          {
            // Disable current.
            catalogueEnable[currentCatalogueIndex] = false;

            // Set new.
            currentCatalogueIndex = i;
            // The new catalogue resumes at the profile its slider last held.
            currentProfileIndex = profilesIndex[currentCatalogueIndex];
            catalogueEnable[currentCatalogueIndex] = true;

            // Set profile.
            volume.profile.value = catalogue[catalogue.Keys.ElementAt(currentCatalogueIndex)][currentProfileIndex];
          }
        }
      }

      // Pushes the buttons to the bottom of the panel.
      GUILayout.FlexibleSpace();
      
      if (GUILayout.Button("RESET", styleButton) == true)
      {
        ResetEffect();
      }

      GUILayout.Space(4f);
      
      if (GUILayout.Button("ONLINE DOCUMENTATION", styleButton) == true)
      {
        Application.OpenURL("https://fronkongames.github.io/store/luts/");
      }
      
      GUILayout.Space(4f);
      
      if (GUILayout.Button("❤️ LEAVE A REVIEW ❤️", styleButton) == true)
      {
        Application.OpenURL("https://assetstore.unity.com/packages/slug/279569");
      }
      
      GUILayout.Space(20f);
      GUILayout.EndVertical();
      
      GUILayout.FlexibleSpace();

      GUILayout.EndHorizontal();
    }

    private void OnDestroy()
    {
      // volume is null when Awake found no FantasyVolume.
      volume?.Release();
    }

    // A toggle box.
    private bool ToggleField(string label, bool value)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, styleLabel);
      value = GUILayout.Toggle(value, string.Empty);
      GUILayout.EndHorizontal();

      return value;
    }

    // A slider.
    private float SliderField(string label, float value, float min = 0.0f, float max = 1.0f)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, styleLabel);
      value = GUILayout.HorizontalSlider(value, min, max);
      GUILayout.EndHorizontal();

      return value;
    }

    // A slider.
    private int SliderField(string label, int value, int min, int max)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, styleLabel);
      // The float from the slider is truncated, so 3.8 becomes 3.
      value = (int)GUILayout.HorizontalSlider(value, min, max);
      GUILayout.EndHorizontal();

      return value;
    }

    // A color picker.
    private Color ColorField(string label, Color value, bool alpha = true)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, styleLabel);

      // RGBToHSV has no alpha output, so alpha is saved first. When alpha is false it is copied
      // back after HSVToRGB, and only hue is editable.
      float alphaTemp = value.a;

      Color.RGBToHSV(value, out float H, out float S, out float V);
      H = GUILayout.HorizontalSlider(H, 0f, 1f);
      value = Color.HSVToRGB(H, S, V);
      if (alpha == false)
      {
        value.a = alphaTemp;
      }

      GUILayout.EndHorizontal();

      return value;
    }
    
    // A Vector3 picker.
    private Vector3 Vector3Field(string label, Vector3 value, string x = "X", string y = "Y", string z = "Z", float min = 0.0f, float max = 1.0f)
    {
      GUILayout.Label(label, styleLabel);
      value.x = SliderField($"   {x}", value.x, min, max);
      value.y = SliderField($"   {y}", value.y, min, max);
      value.z = SliderField($"   {z}", value.z, min, max);
      
      return value;
    }

    // An enum popup.
    private T EnumField<T>(string label, T value) where T : Enum
    {
      string[] names = Enum.GetNames(typeof(T));
      Array values = Enum.GetValues(typeof(T));
      int index = Array.IndexOf(values, value);

      GUILayout.BeginHorizontal();

      GUILayout.Label(label, styleLabel);

      if (GUILayout.Button("<", styleButton) == true)
      {
        // The selection wraps: with three values, pressing < at index 0 moves to index 2, and > at
        // the last index moves to 0.
        index = index > 0 ? index - 1 : values.Length - 1;
      }

      GUILayout.Label(names[index], styleLabel);

      if (GUILayout.Button(">", styleButton) == true)
      {
        index = index < (values.Length - 1) ? index + 1 : 0;
      }

      GUILayout.EndHorizontal();

      return (T)(object)index;
    }
  }
}
