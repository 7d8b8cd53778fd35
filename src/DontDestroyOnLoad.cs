/*
 * Keeps this GameObject alive across scene loads, starting from its first frame.
 */
using UnityEngine;
 
 public class DontDestroyOnLoad : MonoBehaviour
 {
     void Start()
     {
         GameObject.DontDestroyOnLoad(this.gameObject);
     }

 }
