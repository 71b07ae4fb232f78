/*
 * Makes an object wander near its start position by periodically picking a random target within
 * range and easing toward it. Both the easing speed and the retarget interval depend on the
 * offset's length.
 */
using UnityEngine;

public class SmoothRandomPosition : MonoBehaviour
{
    public float speed = 0.5f;
    public float range = 0.2f;

    private Vector3 position;
    private Vector3 offset;
    private float mag;
    private float time;
    private float spd;

    void Start()
    {
        position = transform.position;
        spd = speed;
        time = 0.1f;
        mag = 1;
    }


    void Update()
    {
        time -= Time.deltaTime;
        if (time <= 0)
        {
            offset = Random.insideUnitSphere * range;
            mag = offset.magnitude;
            spd = speed * mag;

            // E.g. speed 0.5 and an offset of length 0.1 give spd 0.05, so the next target is
            // picked after 20 s.
            time = 1 / spd;
        }

        transform.position = Vector3.Slerp(transform.position, position + offset, Time.deltaTime * spd);
    }


}
