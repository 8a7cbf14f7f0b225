/*
 * Jitters the object's local x position around the spot recorded in Start each frame while the
 * shake flag is on; Play and Stop toggle that flag, and both Stop and destruction put the object
 * back there.
 */
using UnityEngine;

public class Shake : MonoBehaviour
{
    public bool shake = false;

    public float Intensity = .35f;
    Vector3 originalPos;
    // Start is called before the first frame update
    void Start()
    {
        originalPos = transform.localPosition;
    }

    void Update()
    {
        if (shake) {
            Vector3 newPos = originalPos + UnityEngine.Random.insideUnitSphere * Intensity;
            // Only x moves; y and z keep their current values.
            newPos.y = transform.localPosition.y;
            newPos.z = transform.localPosition.z;
            transform.localPosition = (newPos);
        }
    }

    public bool IsShaking() {
        return shake;
    }

    public void Play() {
        shake = true;
    }

    public void Stop() {
        shake = false;
        transform.localPosition = originalPos;
    }

    void OnDestroy() {
        transform.localPosition = originalPos;
    }
}
