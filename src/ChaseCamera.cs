/*
 * Third-person camera that sits behind the bisector of the current and next track directions and
 * eases toward the rotation set by RotateCam. Once chase is turned off it only looks at a set
 * point. Shake jiggles its local position for a time that decays.
 */
using System.Collections;
using UnityEngine;

public class ChaseCamera : MonoBehaviour
{
    public Transform target;
    public bool lerpPos;

    private Transform trans;
    private Quaternion rot;
    private Vector3 offset;
    private Vector3 lookAtPos;
    private Vector3 dir;

    public float forwardOffset = 2;
    public float height = 4;
    public float distance = 5;
    public float angleX = 25;
    public float chaseSpeed = 60;
    public float rotationSpeed = 20;
    public bool chase = true;


    void Start()
    {
        trans = GetComponent<Transform>();
    }

    void Update()
    {
        if (chase)
        {
            // dir is the unnormalized sum of two directions, so the back distance scales with its
            // length; two perpendicular unit directions give about 1.41 × distance.
            offset = target.position + target.forward * forwardOffset + dir * -distance + Vector3.up * height;

            // Lerp clamps its factor to 1, so with chaseSpeed 60 any frame longer than about 1/60
            // s snaps straight to the offset.
            if (lerpPos)
                trans.position = Vector3.Lerp(trans.position, offset, Time.deltaTime * chaseSpeed);
            else
                trans.position = offset;

            trans.rotation = Quaternion.Slerp(trans.rotation, rot, Time.deltaTime * rotationSpeed);
        }
        else
            trans.LookAt(lookAtPos);
    }

    public void LookAtThisPos(Vector3 pos)
    {
        lookAtPos = pos;
    }

    public void RotateCam(Vector3 currDir, Vector3 nextDir)
    {
        rot = Quaternion.LookRotation(currDir + nextDir, Vector3.up);
        // Keeps only the yaw of the bisector, forcing the pitch to angleX and the roll to zero.
        rot.eulerAngles = new Vector3(angleX, rot.eulerAngles.y);

        //rotate camera in sync with car rotation
        dir = currDir + nextDir;
    }

    public void Shake(float power, float duration)
    {
        StartCoroutine(ShakeEffect(power, duration));
    }

    IEnumerator ShakeEffect(float _pow, float _dur)
    {
        float t = _dur;
        while (t > 0)
        {
            t -= Time.deltaTime;
            // The nudge shrinks as t runs down and the offsets add up; in chase mode Update would
            // overwrite them.
            trans.localPosition += Random.insideUnitSphere * _pow * t;
            yield return null;
        }
    }
}
