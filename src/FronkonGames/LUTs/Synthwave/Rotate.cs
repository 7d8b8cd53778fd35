/*
 * Turns its GameObject every frame by angularSpeed, in degrees per second, about local axes.
 */
using UnityEngine;

namespace FronkonGames.LUTs.Synthwave
{
  public sealed class Rotate : MonoBehaviour
  {
    [SerializeField] private Vector3 angularSpeed = new(0f, 15f, 0f);
    
    private void Update()
    {
      this.transform.Rotate(this.angularSpeed * Time.deltaTime);
    }
  }
}
