/*
 * Each frame, mouse scroll changes a follow distance and places the camera that far behind the
 * target along its forward axis.
 */
using UnityEngine;



public class CameraZoom : MonoBehaviour

{

    public Transform target;

    public Camera cam;

    private float distance = 5f;

    public float speed = 100f;



    void Update()

    {

        float scroll = Input.mouseScrollDelta.y;

        // Scrolling up shrinks the distance, and Mathf.Max stops it at zero.
        distance = Mathf.Max(0f, distance - scroll * Time.deltaTime * speed);

        cam.transform.position = target.transform.position - cam.transform.forward * distance;

    }

}
