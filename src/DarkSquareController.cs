/*
 * Dark squares are obstacles. A normal square gets a random tilt and scale and may spin. A side
 * square becomes a static wall at a screen edge with an extra off-screen edge collider, and may
 * sway. On player contact the square updates GameController counters. When it is breakable it
 * breaks into loose shards and removes itself, its container and its edge. isSideSquare must be
 * set before Start runs, because Start branches on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DarkSquareController : MonoBehaviour
{
    /// <summary>
    /// A value of "square" picks the larger sizes: 0.5 to 0.8 normally, or 2.8 as a side square,
    /// against 1.8 for other types.
    /// </summary>
    public string darkType;
    public bool isPartOfMacro;
    [HideInInspector]
    public bool isSideSquare;

    public GameObject Container;
    public GameObject[] Shards;

    bool isSpinning;
    Rigidbody2D rb2D;
    float spinSpeed;
    float scale;
    float SidewayForce = 1500f;

    GameObject PreventScreenWrapEdge;

    Vector2 SidewayDir;

    private void Start()
    {
        // Macro squares always take the left-side setup, and they skip the edge collider, the
        // repositioning and the swaying inside it.
        if (isPartOfMacro)
        {
            //Macro squares are set up as side squares before the random setup below
            InitAsSideSquare(true);
        }

        //60% chance to spin
        isSpinning = Random.Range(0f, 1f) < 0.6f;
        //Default Value
        spinSpeed = Random.Range(4f, 10f);
        //Shuffle chance of negate value
        spinSpeed = Random.Range(0f, 1f) < 0.5f ? spinSpeed : spinSpeed * -1f;

        float minScale = darkType == "square" ? 0.5f : 0.5f;
        float maxScale = darkType == "square" ? 0.8f : 0.5f;

        float rotationAmount = 0f;
        if (!isSideSquare)
        {
            rotationAmount = Random.Range(0f, 45f);
            // Only normal squares draw a scale here. Side squares keep the scale InitAsSideSquare
            // set.
            scale = Random.Range(minScale, maxScale);
        }
        else
        {
            //Rotating side square in sync makes it look bad going downwards
            //Makes it look as if side squares havne't scrolled through the screen
            rotationAmount = Random.Range(0f, 259f);
        }

        //Macro squares keep their own rotation and scale
        if (!isPartOfMacro)
        {
            Container.transform.rotation = Quaternion.Euler(0, 0, rotationAmount);
            Container.transform.localScale = new Vector3(scale, scale, 1f);
        }        

        // The spin in Update rotates this body, not the transform of this object.
        rb2D = Container.GetComponent<Rigidbody2D>();

        SidewayDir = Random.Range(1, 2) == 1 ? new Vector2(-1, 0) : Vector2.right;
    }

    // Update is called once per frame
    void Update()
    {
        if (isSpinning && !isSideSquare)
        {
            // Each frame turns by spinSpeed times |spinSpeed| times deltaTime degrees. With
            // spinSpeed 6 at 60 fps that is 0.6 degrees a frame, about 36 degrees a second.
            rb2D.MoveRotation(Mathf.LerpAngle(rb2D.rotation, rb2D.rotation + spinSpeed, Mathf.Abs(spinSpeed) * Time.deltaTime));//per second
        }

        // Once the container despawns below the screen, the stone-move loop that swaying squares
        // start is faded out.
        if (GameTools.DespawnOffScreenBottom(Container, 25f))
        {
            AudioManager.Instance.FadeOut("stoneMove");
        }

        //despawn the screen wrap edge too when off screen
        if(isSideSquare && !isPartOfMacro)
        {         
            GameTools.DespawnOffScreenBottom(PreventScreenWrapEdge, 25f);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The player's magnet field (its effector's collider) is not the player.
        if (collision.usedByEffector) return;
        if (collision.gameObject.CompareTag("Player"))
        {
            // A normal square counts as smashed on any player touch. A side square counts as a
            // large smash only while the shield is up.
            if (!isSideSquare)
            {
                GameController.Instance.DarkSquaresSmashed++;
            }
            else if (isSideSquare && GameController.Instance.ShieldActive)
            {
                GameController.Instance.LargeDarkSquaresSmashed++;
            }
        }

        // A side square breaks only under the shield or during an arrow boost. Otherwise it stays
        // a solid wall.
        if (!isSideSquare || GameController.Instance.ShieldActive || GameController.Instance.PlayerScript.IsArrowBoosting)
        {            
            if (collision.gameObject.CompareTag("Player"))
            {
                if (GameController.Instance.ShieldActive)
                {
                    if (UIManager.Instance.Vibrate)
                    {
                        MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.LightImpact);
                    }
                }
                else
                {
                    if (UIManager.Instance.Vibrate)
                    {
                        MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.Warning);
                    }
                }

                AudioManager.Instance.PlaySound("stoneBreak");
                AudioManager.Instance.FadeOut("stoneMove");

                ScoreManager.Instance.UpdateScoreStreak(false);

                // The coroutine runs on GameController because SpawnShards destroys this object,
                // and a coroutine owned by it would stop then.
                GameController.Instance.StartCoroutine(SpawnShards());
            }
        }
    }

    public IEnumerator SpawnShards()
    {
        foreach (GameObject shard in Shards)
        {
            shard.SetActive(true);
            // Unparenting keeps the shards alive when the container is destroyed.
            shard.transform.SetParent(null);

            if (GameController.Instance.ShieldActive)
            {
                shard.GetComponent<Rigidbody2D>().mass = 0f;//massless shards while shield is active
            }

            // The shard's layer changes after 0.05 seconds. By then the shard may already be gone,
            // hence the Unity null check.
            GameTools.DoAfter(() =>
            {
                if (shard != null)
                {
                    shard.layer = 10;
                }
                return;
            }
            , 0.05f);
        }

        // The square waits one frame so the shards are free before their old parents are
        // destroyed.
        yield return null;

        if (gameObject != null)
        {
            Destroy(gameObject);
        }

        if (Container != null)
        {
            Destroy(Container);
        }       

        if(PreventScreenWrapEdge != null)
        {
            Destroy(PreventScreenWrapEdge);
        }
    }

    public void InitAsSideSquare(bool leftSide)
    {
        isSideSquare = true;

        if (!GameController.Instance.ShieldActive)
        {
            // Without the shield the collider becomes solid. With the shield its trigger setting
            // is left as it was.
            GetComponent<BoxCollider2D>().isTrigger = false;
        }

        Container.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;

        scale = darkType == "square" ? 2.8f : 1.8f;

        if (!isPartOfMacro)
        {            
            //Add a wide edge collider at the side boundary of screen
            float width = 5f;
            // The edge box is 5 by 22 and sits half its width beyond the screen edge, so its inner
            // face lies on the edge. For example, a right edge at x = 3 gives a centre of 5.5 and
            // a span from 3 to 8.
            float height = 22f;

            Vector3 edgePosition = Container.transform.position;

            // The box is placed half its width beyond the screen edge.
            if (!leftSide)
            {
                //Place just outside the right side of screen
                edgePosition.x = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x + width / 2f;
            }
            else
            {
                //Place just outside the left side of screen
                edgePosition.x = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x - width / 2f;
            }            

            PreventScreenWrapEdge = new GameObject("PreventScreenWrapEdge");
            PreventScreenWrapEdge.tag = "DarkSquare";
            BoxCollider2D edgeBox = PreventScreenWrapEdge.AddComponent<BoxCollider2D>();

            if (GameController.Instance.ShieldActive)
            {
                // Under the shield the edge is a trigger so the player can pass through it.
                edgeBox.isTrigger = true;
            }

            // The box keeps its default 1 by 1 size, so the transform scale alone sets it to 5 by
            // 22.
            PreventScreenWrapEdge.transform.localScale = new Vector3(width, height, PreventScreenWrapEdge.transform.localScale.z);
            PreventScreenWrapEdge.transform.position = edgePosition;
        }
      

        //Move to edge of screen
        if (!isPartOfMacro)
        {
            if (leftSide)
            {
                Container.transform.position =
                                    new Vector3(Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x,
                                    Container.transform.position.y, 0);
            }
            else
            {
                Container.transform.position =
                   new Vector3(Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x,
                    Container.transform.position.y, 0);
            }
        }

        //Sway wide square sideways
        if (!isPartOfMacro && Random.Range(0f, 1f) > 0.4f)
        {
             // The check above passes about 60% of the time. The coroutine runs on GameController,
             // so it keeps going after the square's own objects are destroyed.
             GameController.Instance.StartCoroutine(MovingSideSquare(leftSide));

            AudioManager.Instance.FadeIn("stoneMove");
        }
    }

    IEnumerator MovingSideSquare(bool leftSide)
    {
        Vector3 initialPos = Container.transform.position;

        //Sway piece

        float floatAmount = 0;
        float pos = 0;

        // The integer Random.Range gives 1 to 9 whole seconds per swing.
        float floatSpeed = Random.Range(1, 10);
        float dist = Random.Range(2f, 5f);

        if (leftSide)
        {
            // The loop ends once the container is destroyed, which Unity's null check detects.
            while (Container != null)
            {
                // PingPong goes from 0 to π and back, and the sine of that runs 0 to 1 to 0 in
                // each direction. So each swing out to dist and back takes floatSpeed seconds:
                // with floatSpeed 4 and dist 3, the square goes out 3 units and returns in 4
                // seconds.
                floatAmount = Mathf.Sin(Mathf.PingPong(Time.time * Mathf.PI / floatSpeed, Mathf.PI)) * dist;
                pos = leftSide ? (initialPos.x - floatAmount) : (initialPos.x + floatAmount);
                Container.transform.position = new Vector3(pos, Container.transform.position.y, Container.transform.position.z);

                yield return null;
            }
        }
        else
        {
            while (Container != null)
            {
                floatAmount = Mathf.Sin(Mathf.PingPong(Time.time * Mathf.PI / floatSpeed, Mathf.PI)) * dist;
                pos = leftSide ? (initialPos.x - floatAmount) : (initialPos.x + floatAmount);
                Container.transform.position = new Vector3(pos, Container.transform.position.y, Container.transform.position.z);

                yield return null;
            }
        }
    }
}
