/*
 * Orbits the camera around the world origin about the vertical axis while the primary button is
 * held outside UI elements. Horizontal mouse movement times speed gives the degrees turned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RotateCamera : MonoBehaviour
{
    public bool freeze;
    public float speed;
    private Transform trans;

    private float angle;

    void Start()
    {
        trans = GetComponent<Transform>();
    }

    void Update()
    {
        if (freeze)
            return;

        OrbitCamera();
    }

    void OrbitCamera()
    {
        if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            angle += Input.GetAxis("Mouse X") * speed;
            trans.RotateAround(Vector3.zero, Vector3.up, angle);
            // Reset each frame, so only this frame's movement turns the camera.
            angle = 0;
        }
    }
}
