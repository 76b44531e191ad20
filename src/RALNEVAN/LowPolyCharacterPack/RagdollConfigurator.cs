using UnityEngine;

namespace RALNEVAN.LowPolyCharacterPack
{
    /// <summary>
    /// This class configures joints components in the ragdoll, to use the same mass multiplier.This script is used to increase the force of the ragdoll.
    /// </summary>
    public class RagdollConfigurator : MonoBehaviour
    {
        public float massMultiplier = 6f;
        /// <summary>
        /// Runs once. Each call multiplies the masses again: 6 applied twice gives 36.
        /// </summary>
        void Start()
        {
            ChangeAllChildJoints(transform);
        }

        /// <summary>
        /// This method enables projection of the given transform and its children and applies a weight multiplier.
        /// </summary>
        /// <param name="src">The transform to modify.</param>
        public void ChangeAllChildJoints(Transform src)
        {
            if (src.GetComponent<CharacterJoint>())
            {
                src.GetComponent<CharacterJoint>().enableProjection = true;
            }
            if (src.GetComponent<Rigidbody>())
            {
                src.GetComponent<Rigidbody>().mass = massMultiplier * src.GetComponent<Rigidbody>().mass;
            }
            foreach (Transform child in src)
            {
                ChangeAllChildJoints(child);
            }
        }
    }
}
