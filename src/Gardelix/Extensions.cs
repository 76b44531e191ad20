/*
 * Static helpers for sorting a collection by a parallel key sequence, comparing and measuring
 * Vector3 values, rotating a point around a pivot, bounding a vector's length and turning a
 * RectTransform into a Rect. They keep no state, and each method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gardelix
{
    public static class ICollectionExtensions
    {
        public static IEnumerable<TSource> SortLike<TSource, TKey>( this ICollection<TSource> source, IEnumerable<TKey> sortOrder )
        {
            // Sorts the keys and moves each source item along with the key at the same position.
            // Keys must be comparable, and source must hold at least as many items as there are
            // keys, or Array.Sort throws.
            var sortOrderArray = sortOrder.ToArray();
            var sourceArray = source.ToArray();
            Array.Sort( sortOrderArray, sourceArray );
            return sourceArray;
        }
    }
    public static class MathExtensions
    {
        public static bool Near(this Vector3 a, Vector3 b, float tolerance = 0.01f)
        {
            if (tolerance == 0)
                return a == b;
            else
                return (FastSqrMagnitude(a - b) <= tolerance * tolerance);
        }

        public static float FastSqrMagnitude(Vector3 vector)
        {
            return vector.x * vector.x + vector.y * vector.y + vector.z * vector.z;
        }

        public static float FastDistance(this Vector3 a, Vector3 b)
        {
            float diff_V3_axis_x = a.x - b.x; 
            float diff_V3_axis_y = a.y - b.y;
            float diff_V3_axis_z = a.z - b.z;

            return (float)Math.Sqrt(diff_V3_axis_x * diff_V3_axis_x + diff_V3_axis_y * diff_V3_axis_y + diff_V3_axis_z * diff_V3_axis_z);
        }

        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            // The offset from the pivot is rotated and then added back, e.g. point (1,0,0), pivot
            // zero and angles (0,90,0) give (0,0,-1).
            return Quaternion.Euler(angles) * (point - pivot) + pivot;
        }

        public static Vector3 ClampMagnitude( this Vector3 vector, float minMagnitude, float maxMagnitude )
        {
            var magnitude = vector.magnitude;
            // The direction is kept and only the length changes, e.g. length 0.5 with a minimum of
            // 1 becomes length 1.
            if( magnitude < minMagnitude )
                return vector / magnitude * minMagnitude; 
            else if( magnitude > maxMagnitude )
                return vector / magnitude * maxMagnitude;
            else
                return vector;
        }
    }
    public static class Extensions
    {
        public static Rect RectTransformToScreenSpace(RectTransform rt)
        {
            Vector2 size = Vector2.Scale(rt.rect.size, rt.lossyScale);
            // With pivot (0.5,0.5), a scaled size of (100,40) and position (200,300), x is 150 and
            // y is 280.
            float x = rt.position.x - (rt.pivot.x * size.x);
            float y = rt.position.y - ((1.0f - rt.pivot.y) * size.y);
            return new Rect(x, y, size.x, size.y);
        }
    }
}

namespace DentedPixel
{
    public class LeanDummy { }
}
