/*
 * Describes effect regions along a path as either a span from From to To (area) or a single point
 * At (line). PathEffectArea holds a serializable list of them for the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PathEffectRegion
{
    public enum RegionType
    {
        area,
        line,
        stopLine,
    }
    public float From;
    public float To;
    public float At;
    public RegionType type;

    public static float lineWidth = 1;

    public PathEffectRegion(float value)
    {
        At = value;
        type = RegionType.line;
    }

    public PathEffectRegion(float A, float B)
    {
        From = A;
        To = B;
        type = RegionType.area;
    }

    /// <summary>
    /// For a region built as a line, From and To stay 0, so Length is 0.
    /// </summary>
    public float Length
    {
        get
        {
            return To - From;
        }
    }
}


public class PathEffectArea : MonoBehaviour
{
    public List<PathEffectRegion> cfgs = new List<PathEffectRegion>();

}
