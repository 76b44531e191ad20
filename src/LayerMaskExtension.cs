using UnityEngine;

/// <summary>
/// LayerMask extension.
/// </summary>
public static class LayerMaskExtension
{
    /// <summary>
    /// Does the layermask contain the layer?
    /// </summary>
    /// <returns><c>true</c>, if mask includes layer, <c>false</c> otherwise.</returns>
    /// <param name="mask">Mask.</param>
    /// <param name="layer">Layer.</param>
    public static bool Includes(this LayerMask mask, int layer)
    {
        // The shift binds tighter than the AND, so layer 3 tests bit value 8.
        return (mask.value & 1 << layer) != 0;
    }
}
