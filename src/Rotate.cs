using UnityEngine;

public class Rotate : MonoBehaviour
{
    // Degrees per frame at 60 fps, so 0.5 is a slow 30 degrees a second whatever the frame rate.
    public float speed = 0.5f;

    void Update()
    {
        transform.Rotate(new Vector3(0f, 0f, speed * 60f * Time.deltaTime));
    }
}
