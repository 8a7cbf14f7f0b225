using UnityEngine;

/// <summary>
/// Follows the player upward only, never back down, and can run a one-shot shake when shakeCamera
/// is set.
/// </summary>
public class CameraController : MonoBehaviour
{
    [SerializeField]
    private float smoothSpeed = 7f;

    [HideInInspector]
    public bool shakeCamera;

    GameObject player;
    Vector3 offset;
    /// <summary>
    /// Highest player y seen so far; the camera moves only when this grows, so falling never pulls
    /// it down.
    /// </summary>
    float maxAltitude;

    bool offsetSet;
    float zPos;

    float shakeDuration;
    float shakeAmount;
    float originalX;
    Vector3 shakeOffset;

    /// <summary>
    /// World y the player must pass before the camera starts following at all.
    /// </summary>
    float followPoint = -8f;
    float ogShakeDuration = 10f;
    float ogShakeAmount = 0.4f;


    // Start is called before the first frame update
    void Start()
    {
        //Automatic Size Calculation For Border
        Vector2 ScreenSize = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        // Collider spans twice the world point of the top-right screen corner, which covers the
        // whole view when the camera sits centred on the origin.
        GetComponent<BoxCollider>().size = new Vector2(ScreenSize.x * 2, ScreenSize.y * 2);

        originalX = transform.position.x;
        zPos = transform.position.z;
        shakeDuration = ogShakeDuration;
        shakeAmount = ogShakeAmount;
        player = GameObject.FindGameObjectWithTag("Player");
        maxAltitude = player.transform.position.y;
    }

    /// <summary>
    /// Runs after all Update calls, so follow and shake both see the player's final position for
    /// the frame.
    /// </summary>
    void LateUpdate()
    {
        FollowPlayer();

        CameraShake();
    }

    void FollowPlayer()
    {
        if(player.transform.position.y > maxAltitude)
        {
            maxAltitude = player.transform.position.y;
            if(maxAltitude > followPoint)
            {
                // Offset is captured once, at the first climb past followPoint, so the player
                // keeps that same screen height from then on.
                if (!offsetSet)
                {
                    offsetSet = true;
                    offset = transform.position - player.transform.position;
                }

                // Only y tracks the player; x stays put and z keeps the depth it had at start.
                Vector3 targetPos = new Vector3(transform.position.x, player.transform.position.y + offset.y, zPos);

                // A Lerp factor of 7 times deltaTime closes about 12% of the gap per frame at 60
                // fps.
                transform.position = Vector3.Lerp(transform.position, targetPos, smoothSpeed * Time.deltaTime);

            }
        }       
    }

    void ResponsiveScreenSetup()
    {
        if(gameObject.tag == "FuelTankCamera")
        {
            return;
        }

        Camera cam = GetComponent<Camera>();
        Rect rect = cam.rect;
        rect.width = Screen.width;
        rect.height = Screen.height;
        rect.x = 0;
        rect.y = 0;
        cam.rect = rect;
    }

    public void CameraShake()
    {
        if(!shakeCamera)
        {
            return;
        }

        float cameraShakeIntensity = 1f;
        float cameraShakeSpeed = 0.6f;

        Vector3 pos = transform.localPosition - shakeOffset;
        if (shakeDuration > 0)
        {
            // Each frame's jitter replaces the last one, so the camera shakes around its own
            // position instead of drifting.
            shakeOffset = UnityEngine.Random.insideUnitSphere * shakeAmount;
            transform.localPosition = pos + shakeOffset;
            // Unscaled time lets the shake finish even while time scale is slowed or zero.
            shakeDuration -= Time.unscaledDeltaTime * cameraShakeIntensity;
            // The jitter fades out and stays still once it reaches zero.
            shakeAmount = Mathf.Max(0f, shakeAmount - Time.unscaledDeltaTime * cameraShakeSpeed);
        }
        else
        {
            // Both values are reset for the next shake, the last jitter is taken off and x snaps
            // back to its starting value.
            shakeDuration = ogShakeDuration;
            shakeAmount = ogShakeAmount;
            shakeOffset = Vector3.zero;
            pos.x = originalX;
            transform.localPosition = pos;
            shakeCamera = false;
        }
    }
}
