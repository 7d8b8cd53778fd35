/*
 * Acts as a global message list reached through instance, which Awake sets; each message spawns an
 * infoPrefab child that stays for messageTime seconds.
 */
using TMPro;
using UnityEngine;

public class InfoPanel : MonoBehaviour
{
    public static InfoPanel instance;
    public int messageTime;
    [SerializeField]
    GameObject infoPrefab;

    private void Awake()
    {
        instance = this;
    }

    public void AddMessage(string message)
    {
        GameObject info = Instantiate(infoPrefab, transform);
        info.GetComponent<InfoItem>().Init(message, messageTime);
    }
}
