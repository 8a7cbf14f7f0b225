using UnityEngine;

/// <summary>
/// Holds an ID, quantity, percent and extra strings; Start and Update do nothing.
/// </summary>
public class _Data : MonoBehaviour
{
	public string ID;
	public int Qty;
	public float Percent;
	public string[] OtherData;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
