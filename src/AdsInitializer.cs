/*
 * Unity component whose Start and Update methods have empty bodies.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsInitializer : MonoBehaviour
{
    
    void Start ()
    {
    }

    void Update ()
    {
    }
}
