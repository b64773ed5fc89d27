/*
 * Mirrors a source camera's pose across the plane y = 5, after each frame's Update calls.
 */
using UnityEngine;

public class ReflectionCamera : MonoBehaviour
{
    public GameObject sourceCamera;

    private void LateUpdate()
    {
        // Height becomes 10 - y: a source at y = 7 gives 3, both 2 units from y = 5.
        this.transform.position = new Vector3(sourceCamera.transform.position.x, (-sourceCamera.transform.position.y) + 10, sourceCamera.transform.position.z);
        // Negating pitch turns a downward look into the matching upward look.
        this.transform.eulerAngles = new Vector3(-sourceCamera.transform.eulerAngles.x, sourceCamera.transform.eulerAngles.y, sourceCamera.transform.eulerAngles.z);
    }
}
