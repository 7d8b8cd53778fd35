/*
 * Groups the serialized profiles into catalogues, using the part of each name before the first
 * underscore, and draws an immediate-mode panel that applies one profile at a time to the
 * UnrealVolume in the volume profile. Awake builds catalogue and adds one entry to catalogueEnable
 * and profilesIndex for each new catalogue, so all three stay the same length. Start selects the
 * first profile of the first catalogue. OnGUI then switches catalogue with a toggle and profile
 * with a slider.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace FronkonGames.LUTs.Unreal
{
  /// <summary> Runtime demo. </summary>
  public class UnrealDemo : MonoBehaviour
  {
    [Header("This code is only for the demo, not for production environments.")]
    [Space(20f)]
    [SerializeField] private VolumeProfile volumeProfile;
    [SerializeField] private Profile[] profiles;

    private readonly Dictionary<string, List<Profile>> catalogue = new();
    /// <summary>
    /// One toggle flag per catalogue; when another catalogue is switched on, OnGUI switches off the
    /// current one.
    /// </summary>
    private readonly List<bool> catalogueEnable = new();
    /// <summary>
    /// Last slider position for each catalogue, restored when that catalogue becomes current again.
    /// </summary>
    private readonly List<int> profilesIndex = new();

    private UnrealVolume volume;

    private GUIStyle styleTitle;
    private GUIStyle styleLabel;
    private GUIStyle styleButton;

    private int currentCatalogueIndex;
    private int currentProfileIndex;

    private void ResetEffect()
    {
      volume.Reset();

      // Goes back to the first catalogue and its first profile and clears every remembered slider
      // position; the guard below skips applying a profile when none were given.
      currentCatalogueIndex = currentProfileIndex = 0;
      for (int i = 0; i < this.catalogueEnable.Count; i++) this.catalogueEnable[i] = i == currentCatalogueIndex;
      for (int i = 0; i < this.profilesIndex.Count; i++) this.profilesIndex[i] = 0;
      if (this.catalogue.Count > 0) this.volume.profile.value = this.catalogue[this.catalogue.Keys.ElementAt(this.currentCatalogueIndex)][this.currentProfileIndex];
    }

    private void Awake()
    {
      // Styles start null so OnGUI builds them on its first call, since GUI.skin can only be read
      // inside OnGUI.
      this.styleTitle = this.styleLabel = null;
      this.styleButton = null;

      if (Unreal.IsInRenderFeatures() == false)
      {
        Debug.LogWarning("Effect 'Unreal' not found. You must add it as a Render Feature.");
      }

      for (int i = 0; i < this.profiles.Length; i++)
      {
        // A profile named A_1 joins catalogue A; a name without an underscore makes IndexOf return
        // -1, and the range then throws.
        string catalogueName = this.profiles[i].name[..this.profiles[i].name.IndexOf('_')];
        if (this.catalogue.ContainsKey(catalogueName) == true)
        {
          this.catalogue[catalogueName].Add(this.profiles[i]);
        }
        else
        {
          this.catalogue.Add(catalogueName, new List<Profile>() { this.profiles[i] });
          this.catalogueEnable.Add(this.catalogueEnable.Count == 0);
          this.profilesIndex.Add(0);
        }
      }
      
      // Volume stays null if no volume profile is assigned or the profile holds no UnrealVolume.
      this.volume = this.volumeProfile != null && this.volumeProfile.TryGet(out UnrealVolume component) ? component : null;

      // A disabled component gets no Start or OnGUI calls, so the panel only runs with a volume;
      // OnDestroy still runs, which is why it uses the null-conditional.
      this.enabled = Unreal.IsInRenderFeatures() && this.volume != null;
    }

    private void Start() => ResetEffect();

    private void OnGUI()
    {
      // Init styles if not already initialized.
      this.styleTitle ??= new GUIStyle(GUI.skin.label)
      {
        alignment = TextAnchor.LowerCenter,
        fontSize = 26,
        fontStyle = FontStyle.Bold
      };

      this.styleLabel ??= new GUIStyle(GUI.skin.label)
      {
        alignment = TextAnchor.MiddleLeft,
        fontSize = 20,
      };

      this.styleButton ??= new GUIStyle(GUI.skin.button)
      {
        fontSize = 20,
      };

      GUILayout.BeginHorizontal();
      // The column is 400 pixels wide and as tall as the screen; the FlexibleSpace after it keeps
      // the column at the left edge.
      GUILayout.BeginVertical("box", GUILayout.Width(400), GUILayout.Height(Screen.height));
      GUILayout.Space(10f);

      GUILayout.Label("UNREAL DEMO", this.styleTitle);
      GUILayout.Space(10);
      
      this.volume.intensity.value = SliderField("Intensity", this.volume.intensity.value);
      
      if (this.catalogue.Keys.Count > 0)
      {
        for (int i = 0; i < this.catalogue.Keys.Count; i++)
        {
          GUILayout.BeginHorizontal();
          this.catalogueEnable[i] = GUILayout.Toggle(this.catalogueEnable[i], string.Empty, GUILayout.Width(16));
          GUILayout.Label(this.catalogue.Keys.ElementAt(i), this.styleLabel, GUILayout.Width(150f));
          // Only the current catalogue's slider responds; GUI.enabled is set back afterwards so
          // later controls stay usable.
          GUI.enabled = i == this.currentCatalogueIndex;
          // The float is truncated: with three profiles the range is 0 to 2 and 1.7 picks profile
          // 1, while one profile collapses the range to 0.
          int newIndex = (int)GUILayout.HorizontalSlider(this.profilesIndex[i], 0, this.catalogue[this.catalogue.Keys.ElementAt(i)].Count - 1, GUILayout.Width(234));
          if (newIndex != this.profilesIndex[i])
          {
            // Disabled sliders cannot move, so a change here belongs to the current catalogue and
            // is applied at once.
            this.profilesIndex[i] = this.currentProfileIndex = newIndex;
            this.volume.profile.value = this.catalogue[this.catalogue.Keys.ElementAt(this.currentCatalogueIndex)][this.currentProfileIndex];
          }

          GUI.enabled = true;
          GUILayout.EndHorizontal();
        }

        // This second pass catches a toggle just switched on for another catalogue: it switches
        // the old one off first, then makes the new one current and applies its remembered
        // profile.
        for (int i = 0; i < this.catalogue.Keys.Count; i++)
        {
          if (this.catalogueEnable[i] == true && this.currentCatalogueIndex != i)
          {
            this.catalogueEnable[this.currentCatalogueIndex] = false;
            this.currentCatalogueIndex = i;
            this.currentProfileIndex = this.profilesIndex[this.currentCatalogueIndex];
            
            this.catalogueEnable[this.currentCatalogueIndex] = true;
            this.volume.profile.value = this.catalogue[this.catalogue.Keys.ElementAt(this.currentCatalogueIndex)][this.currentProfileIndex];
          }
        }
      }

      GUILayout.FlexibleSpace();
      if (GUILayout.Button("RESET", this.styleButton) == true)
      {
        ResetEffect();
      }

      GUILayout.Space(4f);
      
      if (GUILayout.Button("ONLINE DOCUMENTATION", this.styleButton) == true)
      {
        Application.OpenURL("https://fronkongames.github.io/store/luts/");
      }
      
      GUILayout.Space(4f);
      
      if (GUILayout.Button("❤️ LEAVE A REVIEW ❤️", this.styleButton) == true)
      {
        Application.OpenURL("https://assetstore.unity.com/packages/slug/279579");
      }

      GUILayout.Space(20f);
      GUILayout.EndVertical();
      GUILayout.FlexibleSpace();
      GUILayout.EndHorizontal();
    }

    private void OnDestroy() => this.volume?.Release();

    private bool ToggleField(string label, bool value)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, this.styleLabel);
      value = GUILayout.Toggle(value, string.Empty);
      GUILayout.EndHorizontal();

      return value;
    }

    private float SliderField(string label, float value, float min = 0f, float max = 1f)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, this.styleLabel);
      value = GUILayout.HorizontalSlider(value, min, max);
      GUILayout.EndHorizontal();
      return value;
    }

    /// <summary>
    /// The cast truncates, so max is reached only at the very end of the slider.
    /// </summary>
    private int SliderField(string label, int value, int min, int max)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, this.styleLabel);
      value = (int)GUILayout.HorizontalSlider(value, min, max);
      GUILayout.EndHorizontal();
      return value;
    }

    private Color ColorField(string label, Color value, bool alpha = true)
    {
      GUILayout.BeginHorizontal();

      GUILayout.Label(label, this.styleLabel);

      // Only hue can be edited, while saturation and value carry over; HSVToRGB returns alpha 1,
      // so the saved alpha is restored only when alpha is false.
      float alphaSave = value.a;
      Color.RGBToHSV(value, out float h, out float s, out float v);

      h = GUILayout.HorizontalSlider(h, 0f, 1f);
      value = Color.HSVToRGB(h, s, v);
      if (alpha == false) value.a = alphaSave;

      GUILayout.EndHorizontal();
      return value;
    }

    /// <summary>
    /// The label sits on its own row, then each component gets an indented slider row with the same
    /// min and max.
    /// </summary>
    private Vector3 Vector3Field(string label, Vector3 value, string x = "X", string y = "Y", string z = "Z", float min = 0f, float max = 1f)
    {
      GUILayout.Label(label, this.styleLabel);
      value.x = SliderField("   " + x, value.x, min, max);
      value.y = SliderField("   " + y, value.y, min, max);
      value.z = SliderField("   " + z, value.z, min, max);

      return value;
    }

    private T EnumField<T>(string label, T value) where T : Enum
    {
      string[] strings = Enum.GetNames(typeof(T));
      Array values = Enum.GetValues(typeof(T));

      int index = Array.IndexOf(values, value);
      
      GUILayout.BeginHorizontal();
      GUILayout.Label(label, this.styleLabel);
      // The arrows wrap: with three values, < at index 0 gives 2 and > at index 2 gives 0.
      if (GUILayout.Button("<", this.styleButton) == true)
        index = index > 0 ? index - 1 : values.Length - 1;

      GUILayout.Label(strings[index], this.styleLabel);
      if (GUILayout.Button(">", this.styleButton) == true)
        index = index < values.Length - 1 ? index + 1 : 0;
	  
      GUILayout.EndHorizontal();

      return (T)(object)index;
    }
  }
}
