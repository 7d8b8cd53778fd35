using UnityEngine;
using UnityEngine.VFX.Utility;
using UnityEngine.VFX;

public class LootDrop : MonoBehaviour
{
    public GameObject lootObject;
    public VisualEffect lootVFX;
    
    // Start is called before the first frame update
    void Start()
    {
        lootVFX.Play();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void  OnTriggerEnter ( Collider co  )
    {
        if(co.gameObject.tag == "Player")
        {
            lootVFX.Stop();
            lootObject.SetActive(false);
            // The 5-second delay lets particles already emitted finish after Stop halts new
            // spawns.
            Destroy(gameObject,5);
        }
    }
}
