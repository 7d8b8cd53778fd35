/*
 * Draws an IMGUI side panel for adjusting an AnimeVolume taken from the assigned VolumeProfile.
 * The panel has an intensity slider and a second slider that picks one of the serialized LUT
 * profiles. Awake looks up the volume and switches the component off when the render feature or
 * the volume is missing. Start and the RESET button both go through ResetEffect, and OnDestroy
 * resets the volume again. GUI styles are built lazily inside OnGUI, since GUI.skin can only be
 * read there.
 */
using System;
using FronkonGames.LUTs.Anime;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary> Demo code. </summary>
public class AnimeDemo : MonoBehaviour
{
  [Header("This code is only for the demo, not for production environments.")]
  [Space(20f)]
  [SerializeField] private VolumeProfile volumeProfile = default;
  [SerializeField] private Profile[] profiles = default;
  /// <summary>
  /// Null when no profile is assigned or the profile holds no AnimeVolume, and every use below
  /// checks for that.
  /// </summary>
  private AnimeVolume volume;
  
  private GUIStyle styleTitle;
  private GUIStyle styleLabel;
  private GUIStyle styleButton;

  /// <summary>
  /// Index into profiles, kept between 0 and Length - 1 by the integer slider.
  /// </summary>
  private int profileIndex;

  /// <summary>
  /// Resets the volume first, then selects the first profile, so the volume and the slider start
  /// out matching.
  /// </summary>
  private void ResetEffect()
  {
    volume?.Reset();
    profileIndex = 0;
    // Skipping an empty array avoids indexing profiles[0] when no profiles were assigned.
    if (profiles.Length > 0 && volume != null)
      volume.profile.value = profiles[profileIndex];
  }

  private void Awake()
  {
    // Clearing the styles makes OnGUI rebuild them on its first call.
    styleTitle = styleLabel = styleButton = null;

    if (Anime.IsInRenderFeatures() == false)
      Debug.LogWarning($"Effect '{Anime.ShaderName}' not found. You must add it as a Render Feature.");
    
    volume = volumeProfile != null && volumeProfile.TryGet(out AnimeVolume _effect) ? _effect : null;
    // A disabled component gets no Start or OnGUI calls, so the panel stays hidden unless both the
    // render feature and the volume exist.
    enabled = Anime.IsInRenderFeatures() && volume != null;
  }

  private void Start()
  {
    ResetEffect();
  }

  private void OnGUI()
  {
    // Each style is created only once and then reused on every later OnGUI call.
    if (styleTitle == null)
    {
      styleTitle = new GUIStyle(GUI.skin.label);
      styleTitle.alignment = TextAnchor.LowerCenter;
      styleTitle.fontSize = 28;
      styleTitle.fontStyle = FontStyle.Bold;
    }

    if (styleLabel == null)
    {
      styleLabel = new GUIStyle(GUI.skin.label);
      styleLabel.alignment = TextAnchor.UpperLeft;
      styleLabel.fontSize = 22;
    }
    if (styleButton == null)
    {
      styleButton = new GUIStyle(GUI.skin.button);
      styleButton.fontSize = 22;
    }

    GUILayout.BeginHorizontal();
    {
      // The panel is 400 pixels wide and as tall as the screen.
      Rect controlPanelSize = new Rect(0f, 0f, 400f, Screen.height);
      GUILayout.BeginVertical("box", GUILayout.Width(controlPanelSize.width), GUILayout.Height(controlPanelSize.height));
      {
        GUILayout.Space(10f);
        GUILayout.Label("ANIME DEMO", styleTitle);
        GUILayout.Space(10f);
        if (volume != null)
        {
          volume.intensity.value = SliderField("Intensity", volume.intensity.value, 0f, 1f);
          if (profiles.Length > 0)
          {
            // With three profiles the slider range is 0 to 2, and the cast in the int SliderField
            // turns positions such as 1.7 into index 1.
            profileIndex = SliderField("Profile", profileIndex, 0, profiles.Length - 1);
            // The selected profile is written back on every OnGUI call, not only when the slider
            // moves.
            volume.profile.value = profiles[profileIndex];
          }
        }

        // The flexible space pushes the buttons to the bottom of the panel.
        GUILayout.FlexibleSpace();

        if (GUILayout.Button("RESET", styleButton))
          ResetEffect();

        GUILayout.Space(4f);
        if (GUILayout.Button("ONLINE DOCUMENTATION", styleButton))
          Application.OpenURL("https://fronkongames.github.io/store/luts/");

        GUILayout.Space(4f);
        if (GUILayout.Button("❤️ LEAVE A REVIEW ❤️", styleButton))
          Application.OpenURL("https://assetstore.unity.com/packages/slug/276902");
                     
        GUILayout.Space(20f);

      }
      GUILayout.EndVertical();
      // This space takes up the rest of the row, so the panel stays on the left edge.
      GUILayout.FlexibleSpace();
    }
    GUILayout.EndHorizontal();
  }    

  private void OnDestroy()
  {
    volume?.Reset();
  }
  
  // Toggle field.
  private bool ToggleField(string label, bool value)
  {
    GUILayout.BeginHorizontal();
    GUILayout.Label(label, styleLabel);
    // The toggle gets empty text because its caption comes from the label before it.
    value = GUILayout.Toggle(value, string.Empty);
    GUILayout.EndHorizontal();

    return value;
  }

  // Slider field.
  private float SliderField(string label, float value, float min = 0f, float max = 1f)
  {
    GUILayout.BeginHorizontal();
    GUILayout.Label(label, styleLabel);
    value = GUILayout.HorizontalSlider(value, min, max);
    GUILayout.EndHorizontal();

    return value;
  }
  
  // Slider field with ints.
  private int SliderField(string label, int value, int min, int max)
  {
    GUILayout.BeginHorizontal();
    GUILayout.Label(label, styleLabel);
    // The cast truncates, so the top value is reached only when the handle sits at the far right
    // end.
    value = (int)GUILayout.HorizontalSlider(value, min, max);
    GUILayout.EndHorizontal();

    return value;
  }

  // Color field.
  private Color ColorField(string label, Color value, bool alpha = true)
  {
    GUILayout.BeginHorizontal();
    GUILayout.Label(label, styleLabel);
    // Only the hue is editable, and saturation and value go back through unchanged.
    float savedAlpha = value.a;
    Color.RGBToHSV(value, out float H, out float S, out float V);
    H = GUILayout.HorizontalSlider(H, 0f, 1f);
    value = Color.HSVToRGB(H, S, V);
    // HSVToRGB returns alpha 1, so the saved alpha is restored when alpha editing is off.
    if (alpha == false)
      value.a = savedAlpha;
    GUILayout.EndHorizontal();
    
    return value;
  }
  
  // Vector3 field.
  private Vector3 Vector3Field(string label, Vector3 value, string x = "X", string y = "Y", string z = "Z", float min = 0f, float max = 1f)
  {
    GUILayout.Label(label, styleLabel);
    // All three axes share the same min and max, and the leading spaces indent their labels under
    // the main label.
    value.x = SliderField($"   {x}", value.x, min, max);
    value.y = SliderField($"   {y}", value.y, min, max);
    value.z = SliderField($"   {z}", value.z, min, max);

    return value;
  }
  
  // Enum field.
  private T EnumField<T>(string label, T value) where T : Enum
  {
    string[] names = Enum.GetNames(typeof(T));
    Array values = Enum.GetValues(typeof(T));
    // Gets the current value's position so that the arrows can step from it.
    int index = Array.IndexOf(values, value);
    
    GUILayout.BeginHorizontal();
    GUILayout.Label(label, styleLabel);

    if (GUILayout.Button("<", styleButton))
      index = index > 0 ? index - 1 : values.Length - 1;

    GUILayout.Label(names[index], styleLabel);
    
    if (GUILayout.Button(">", styleButton))
      index = index < values.Length - 1 ? index + 1 : 0;
  
    GUILayout.EndHorizontal();

    return (T)(object)index;
  }          
}
