// Stand-in for the MyBox asset-store library: the two inspector attributes that src/ uses.
using System;

namespace MyBox
{
    /// <summary>Shows a field greyed out in the inspector; no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }

    /// <summary>Puts a button for the method in the inspector; no effect at run time.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonMethodAttribute : Attribute { }
}
