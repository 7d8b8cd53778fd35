/*
 * Selects sine or Perlin noise motion for camera shake.
 */
namespace Bralezo.Scripts.CharacterController.PlayerCamera {
    public enum PlayerCameraShakePattern
    {
        Sine,
        PerlinNoise
    }
}
