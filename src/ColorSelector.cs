using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

#region Events
[System.Serializable]
public class ColorChangedEvent : UnityEvent<Color> { } // Event delegate triggered when the colour change

/// <summary>
/// Unlike ColorChangedEvent this has no Serializable attribute, so Unity does not serialize fields
/// of this type.
/// </summary>
public class HSVChangedEvent : UnityEvent<float, float, float> { } // Event delegate triggered when the H, S or V change
#endregion
