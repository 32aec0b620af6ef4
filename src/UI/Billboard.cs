/*
 * Each frame, turns this UI element to match the main camera's rotation, combined with its
 * starting rotation and a -90 degree tilt about X.
 */
using UnityEngine;

namespace TerraScape.UI
{
    public class Billboard : MonoBehaviour
    {

        private Camera cam;
        private Quaternion initialRotation;

        private void Start()
        {
            cam = Camera.main;
            initialRotation = transform.rotation;
        }

        private void Update()
        {
            GetComponent<RectTransform>().rotation = cam.transform.rotation * (initialRotation * Quaternion.Euler(-90, 0, 0));
        }
    }
}
