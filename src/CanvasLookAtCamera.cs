/*
 * Turns this RectTransform every frame so that it faces away from the main camera, which keeps the
 * canvas readable from that camera.
 */
using UnityEngine;

public class CanvasLookAtCamera : MonoBehaviour
{
    private GameObject mainCamera;
    private RectTransform rectTransform;

    private void Awake()
    {
        mainCamera = Camera.main.gameObject;
        rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        rectTransform.rotation = Quaternion.LookRotation(rectTransform.position - mainCamera.transform.position);
    }
}
