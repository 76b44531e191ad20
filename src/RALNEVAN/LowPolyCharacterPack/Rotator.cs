using UnityEngine;

namespace RALNEVAN.LowPolyCharacterPack
{
    /// <summary>
    /// This class is used to rotate our character for the customization menu.
    /// </summary>
    public class Rotator : MonoBehaviour
    {
        public Vector3 rotationVector = Vector3.zero;
        /// <summary>
        /// rotationVector is in degrees per second per axis, scaled by deltaTime so the speed does
        /// not depend on frame rate.
        /// </summary>
        void Update()
        {
            transform.Rotate(rotationVector * Time.deltaTime);
        }
    }
}
