/*
 * At start, connects this object's spline segment to each segment in nextList, as set in the
 * Inspector.
 */
using UnityEngine;
using FluffyUnderware.Curvy;

public class CurvyConnHelpper : MonoBehaviour 
{
    public CurvySplineSegment[] nextList;
    private CurvySplineSegment self;
    // Use this for initialization
    void Start()
    {
        Connect();
	}

    void Connect()
    {
        // Looked up once and then cached.
        if (self == null) self = this.GetComponent<CurvySplineSegment>();
        foreach(CurvySplineSegment seg in nextList)
        {
            self.ConnectTo(seg, true, false, ConnectionHeadingEnum.Auto);
        }
    }
}
