/*
 * Builds a cluster of slime particles around one container GameObject and handles them as a single
 * unit. The constructor picks the spawn point, part count and scale range from the slime type and
 * scene, spawns each part through SlimeManager and tags it with a shared Guid. SetPosition and
 * SetParent then move the container, and DestroySlime removes parts and container together. The
 * type derives from UnityEngine.Object, is created with new and uses the inherited static Destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SlimeBlob : Object
{
    /// <summary>
    /// Copied into each part's SlimeParticleController so parts can be traced back to this blob.
    /// </summary>
    private System.Guid blobID; 
    public string type; 
    private float minSlimePartScale, maxSlimePartScale;
    private int numParts; 
    public GameObject[] slimeParticles;
    private GameObject container; 

    /// <summary>
    /// Multiplier for corrupt slimes, raised to 1.1 in game.
    /// </summary>
    private float corruptScale = 0.8f; 
    private float deadScale = 1.2f; 

    /// <summary>
    /// Applied to both scale bounds for every type.
    /// </summary>
    private float scaleOverride = 0.8f; 
    private float minOffset = -0.6f; 
    private float maxOffset = 0.6f; 
    /// <summary>
    /// Integer Random.Range excludes its upper bound, so a normal blob has 3 to 5 parts.
    /// </summary>
    private int minParts = 3; 
    private int maxParts = 6; 

    public SlimeBlob(string slimeType, bool inGame = true, bool _double = false){
        blobID = System.Guid.NewGuid(); 
        // In game the blob spawns at a random position, or at the origin when corrupt; outside the
        // game it starts at the origin, and z is always 0.
        Vector3 spawnPos = inGame ? GameTools.RandomSpawnPosition(40) : new Vector3(0,0,0); 
        if(slimeType == "corrupt" && inGame){
            spawnPos = Vector3.zero; 
        }
        spawnPos.z = 0; 

        container = new GameObject("SlimeContainer");
        container.transform.position = spawnPos; 

        // Fuel blobs get a gravity-free, interpolated Rigidbody2D and a trigger BoxCollider2D.
        if (slimeType == "fuel")
        {
            container.layer = 14; 
            Rigidbody2D _rb = container.AddComponent<Rigidbody2D>();
            _rb.gravityScale = 0;
            _rb.mass = 0.5f;
            _rb.interpolation = RigidbodyInterpolation2D.Interpolate; 
            BoxCollider2D _bc = container.AddComponent<BoxCollider2D>();
            _bc.isTrigger = true; 
        }

        // With _double, Random.Range(2, 3) always gives 2 parts; corrupt blobs always have 1.
        numParts = _double ? Random.Range(2, 3) : Random.Range(minParts, maxParts);
        numParts = slimeType == "corrupt" ? 1 : numParts; 
        slimeParticles = new GameObject[numParts];
        type = slimeType; 
        minSlimePartScale = slimeType == "corrupt" ? 5 : GameTools.ResponsiveSize(3.5f);
        maxSlimePartScale = slimeType == "corrupt" ? 5 : GameTools.ResponsiveSize(6f); 
        minSlimePartScale *= scaleOverride; 
        maxSlimePartScale *= scaleOverride; 
        // OpenChest multiplies sizes and offsets by 90; the offset fields keep that value for
        // later SetPosition calls.
        if(SceneManager.GetActiveScene().name == "OpenChest")
        {
            minSlimePartScale *= 90;
            maxSlimePartScale *= 90;
            minOffset *= 90;
            maxOffset *= 90;
        }
        // A corrupt part in game spans 5 × 0.8 × 1.1 = 4.4 at both bounds, elsewhere 5 × 0.8 × 0.8
        // = 3.2.
        if(slimeType == "corrupt"){
            if(inGame){
                corruptScale = 1.1f; 
            }
            minSlimePartScale *= corruptScale; 
            maxSlimePartScale *= corruptScale; 
        }
        for(int i = 0; i < numParts; i++){
            Vector3 randomPos = slimeType == "corrupt" ? Vector3.zero : new Vector3(Random.Range(minOffset, maxOffset), Random.Range(minOffset, maxOffset), 0);
            slimeParticles[i] = SlimeManager.Instance.SpawnSlimeParticle(randomPos, minSlimePartScale, maxSlimePartScale, slimeType, default(Vector3));
            // The position is set after parenting so the offset is relative to the container.
            slimeParticles[i].transform.parent = container.transform;
            if (slimeType == "corrupt")
            {
                slimeParticles[i].transform.localPosition = randomPos;
            }else{
                slimeParticles[i].transform.localPosition = randomPos;
            }
            SlimeParticleController _partScript = slimeParticles[i].GetComponent<SlimeParticleController>(); 
            _partScript.blobID = blobID; 
            _partScript.blobIDString = blobID.ToString(); 
            _partScript.isBlob = true; 
            _partScript.originalPos = randomPos; 
        }
    }

    /// <summary>
    /// Swings the container right of its start by up to dist and back, since sin over a ping-pong
    /// of 0..π stays within 0..1; with moveSpeed 5 one outward swing lasts 5 s. It ends once the
    /// container is gone or the magnet is active.
    /// </summary>
    IEnumerator MovingSlime()
    {
        Vector3 initialPos = container.transform.position;
        float screenLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;
        float screenRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x;
        float distanceLeft = 0f;
        float newPosX = 0f;
        float moveSpeed = type == "corrupt" ? 7 : Random.Range(5, 20);
        float dist = type == "corrupt" ? 15 : Random.Range(6f, 12f);
        while (container != null)
        {
            if(GameController.Instance.MagnetActive){
                yield break;
            }
            distanceLeft = Mathf.Sin(Mathf.PingPong(Time.time * Mathf.PI / moveSpeed, Mathf.PI)) * dist;
            newPosX = initialPos.x + distanceLeft;
            if (newPosX > screenRight)
            {
                // Move to left side of screen
                newPosX = screenLeft + (newPosX - screenRight);
            }
            container.transform.position = new Vector3(newPosX, container.transform.position.y, container.transform.position.z);
            yield return null;
        }
    }
    
    /// <summary>
    /// Moves the container and rerolls every part's scatter around it.
    /// </summary>
    public void SetPosition(Vector3 passedInPos)
    {
        // z is flattened to 0; corrupt blobs are placed relative to their parent, others in world
        // space.
        Vector3 posToSet = passedInPos; posToSet.z = 0; 
        if(type == "corrupt"){
            container.transform.localPosition = posToSet;  
        }else{
            container.transform.position = posToSet; 
        }
        for(int i = 0; i < numParts; i++){
            Vector3 randomPos = type == "corrupt" ? Vector3.zero : new Vector3(Random.Range(minOffset, maxOffset), Random.Range(minOffset, maxOffset), 0);
            if(type == "corrupt"){
                slimeParticles[i].transform.localPosition = randomPos; 
            }else{
                slimeParticles[i].transform.localPosition = randomPos; 
            }
            slimeParticles[i].GetComponent<SlimeParticleController>().originalPos = randomPos; 
        }
    }

    public void SetParent(Transform parent){
        container.transform.parent = parent; 
    }

    public System.Guid GetBlobID(){
        return blobID; 
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the parts and the container disappear
    /// together.
    /// </summary>
    public void DestroySlime(){
        // Destroy all particles attached to comtainers 
        for(int i = 0; i < numParts; i++){
            Destroy(slimeParticles[i]); 
        }

        Destroy(container); // This should destroy blob 
        
    }
}
