// Stand-in for the RFX4 effect asset's settings script: a particle effect shown or hidden by
// IsVisible. There are no particles here; the flag is all there is to see.
using UnityEngine;

public class RFX4_EffectSettings : MonoBehaviour
{
    [SerializeField]
    private bool isVisible = true;

    public bool IsVisible
    {
        get => isVisible;
        set => isVisible = value;
    }
}
