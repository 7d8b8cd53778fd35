/*
 * Spins its GameObject by angularSpeed degrees per second, scaled by frame time.
 */
using UnityEngine;

namespace FronkonGames.LUTs.Horror
{
  public sealed class Rotate : MonoBehaviour
  {
    [SerializeField]
    private Vector3 angularSpeed = new Vector3(0f, 15f, 0f);
    
    private void Update()
    {
      transform.Rotate(angularSpeed * Time.deltaTime);
    }
  }
}
