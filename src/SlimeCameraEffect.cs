using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// The slime camera's cut-out image effect. SlimeManager sets the fuel and trail colours and
    /// the stroke size on its material; drawing with it is the renderer's part.
    /// </summary>
    public class SlimeCameraEffect : MonoBehaviour
    {
        public Material cutOutMaterial;
    }
}
