/*
 * Calls the lifecycle manager's bootstrapped initialization when this component starts.
 */
using UnityEngine;

namespace Bralezo.Scripts
{
   public class BralezoLifeCycleBootstrapper : MonoBehaviour 
   {
      void Start()
      {
         BralezoLifeCycleManager.InitializeBootstrapped();
      }
   }
}
