/*
 * Starts the GameTools shine coroutine each time this object is enabled.
 */
using UnityEngine;
 
public class Shine : MonoBehaviour 
{
    void OnEnable() {
        StartCoroutine(GameTools.Shine(gameObject, 0, 0));
    }
}
