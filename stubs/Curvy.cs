// Stand-in for the Curvy spline plug-in (FluffyUnderware.Curvy): a spline is the polyline through
// its child CurvySplineSegment objects, a SplineController moves its object along it, and the
// generator modules only hold the values the game sets (no meshing).
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public enum CurvyClamping { Clamp, Loop }

    public enum ConnectionHeadingEnum { Minus, Sharp, Plus, Auto }

    /// <summary>A control point of a spline; links to other segments are only recorded.</summary>
    public class CurvySplineSegment : MonoBehaviour
    {
        public List<CurvySplineSegment> Connections = new List<CurvySplineSegment>();

        /// <summary>
        /// syncPosition, syncRotation and heading are ignored, so connected segments are never
        /// moved or turned to match. In Curvy, these options make connected control points follow
        /// each other.
        /// </summary>
        public void ConnectTo(CurvySplineSegment target, bool syncPosition, bool syncRotation, ConnectionHeadingEnum heading)
        {
            if (target == null || target == this)
            {
                return;
            }
            if (!Connections.Contains(target))
            {
                Connections.Add(target);
            }
            if (!target.Connections.Contains(this))
            {
                target.Connections.Add(this);
            }
        }
    }

    /// <summary>A polyline through the world positions of its child segments, read fresh on each call.</summary>
    public class CurvySpline : MonoBehaviour
    {
        private List<Vector3> GetPoints()
        {
            var points = new List<Vector3>();
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (child.GetComponent<CurvySplineSegment>() != null)
                {
                    points.Add(child.position);
                }
            }
            return points;
        }

        public float Length
        {
            get
            {
                List<Vector3> points = GetPoints();
                float length = 0f;
                for (int i = 1; i < points.Count; i++)
                {
                    length += Vector3.Distance(points[i - 1], points[i]);
                }
                return length;
            }
        }

        public Vector3 InterpolateByDistance(float distance)
        {
            List<Vector3> points = GetPoints();
            if (points.Count == 0)
            {
                return transform.position;
            }
            float left = Mathf.Max(distance, 0f);
            for (int i = 1; i < points.Count; i++)
            {
                float piece = Vector3.Distance(points[i - 1], points[i]);
                if (left <= piece && piece > 0f)
                {
                    return Vector3.Lerp(points[i - 1], points[i], left / piece);
                }
                left -= piece;
            }
            return points[points.Count - 1];
        }

        public float DistanceToTF(float distance)
        {
            float length = Length;
            return length > 0f ? Mathf.Clamp01(distance / length) : 0f;
        }

        public Quaternion GetOrientationFast(float tf)
        {
            List<Vector3> points = GetPoints();
            float left = Mathf.Clamp01(tf) * Length;
            Vector3 direction = Vector3.zero;
            for (int i = 1; i < points.Count; i++)
            {
                float piece = Vector3.Distance(points[i - 1], points[i]);
                if (piece <= 0f)
                {
                    continue;
                }
                direction = points[i] - points[i - 1];
                if (left < piece)
                {
                    break;
                }
                left -= piece;
            }
            if (direction.magnitude < 1e-6f)
            {
                return Quaternion.identity;
            }
            return Quaternion.LookRotation(direction.normalized, Vector3.up);
        }
    }
}

namespace FluffyUnderware.Curvy.Controllers
{
    /// <summary>Moves its object along Spline at Speed world units per second while playing.</summary>
    public class SplineController : MonoBehaviour
    {
        public CurvySpline Spline;
        public float Speed;
        public CurvyClamping Clamping = CurvyClamping.Clamp;

        private float absolutePosition;
        private bool playing;

        public bool IsPlaying
        {
            get { return playing; }
        }

        public float AbsolutePosition
        {
            get { return absolutePosition; }
            set
            {
                float length = SplineLength();
                if (Clamping == CurvyClamping.Loop)
                {
                    absolutePosition = length > 0f ? Mathf.Repeat(value, length) : 0f;
                }
                else
                {
                    absolutePosition = Mathf.Clamp(value, 0f, length);
                }
                ApplyToTransform();
            }
        }

        public float Position
        {
            get
            {
                float length = SplineLength();
                return length > 0f ? absolutePosition / length : 0f;
            }
            set { AbsolutePosition = value * SplineLength(); }
        }

        public void Play()
        {
            playing = true;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Prepare()
        {
            ApplyToTransform();
        }

        protected virtual void Update()
        {
            if (!playing || Spline == null)
            {
                return;
            }
            AbsolutePosition = absolutePosition + Speed * Time.deltaTime;
        }

        private float SplineLength()
        {
            return Spline != null ? Spline.Length : 0f;
        }

        private void ApplyToTransform()
        {
            if (Spline == null)
            {
                return;
            }
            transform.position = Spline.InterpolateByDistance(absolutePosition);
            transform.rotation = Spline.GetOrientationFast(Spline.DistanceToTF(absolutePosition));
        }
    }
}

namespace FluffyUnderware.Curvy.Generator
{
    public enum CGColliderEnum { None, Mesh, Concave, Box, Sphere }

    /// <summary>A module slot; LinkTo records the link on both slots.</summary>
    public class CGModuleSlot
    {
        public List<CGModuleSlot> LinkedSlots = new List<CGModuleSlot>();

        public void LinkTo(CGModuleSlot other)
        {
            if (other == null || other == this)
            {
                return;
            }
            if (!LinkedSlots.Contains(other))
            {
                LinkedSlots.Add(other);
            }
            if (!other.LinkedSlots.Contains(this))
            {
                other.LinkedSlots.Add(this);
            }
        }
    }

    public class CGModuleInputSlot : CGModuleSlot
    {
    }

    public class CGModuleOutputSlot : CGModuleSlot
    {
    }

    public class CGModule : MonoBehaviour
    {
    }

    /// <summary>Holds its modules as children; Refresh only counts the calls.</summary>
    public class CurvyGenerator : MonoBehaviour
    {
        public List<CGModule> Modules = new List<CGModule>();
        public int RefreshCount;

        public T AddModule<T>() where T : CGModule
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(transform, false);
            T module = go.AddComponent<T>();
            Modules.Add(module);
            return module;
        }

        public void Refresh(bool forceUpdate = false)
        {
            RefreshCount++;
        }
    }
}

namespace FluffyUnderware.Curvy.Generator.Modules
{
    public class InputSplinePath : CGModule
    {
        public CGModuleOutputSlot Path = new CGModuleOutputSlot();

        public CurvySpline Spline { get; set; }
    }

    public class InputSplineShape : CGModule
    {
        public CGModuleOutputSlot OutShape = new CGModuleOutputSlot();
    }

    public class BuildShapeExtrusion : CGModule
    {
        public CGModuleInputSlot InPath = new CGModuleInputSlot();
        public CGModuleInputSlot InCross = new CGModuleInputSlot();
        public CGModuleOutputSlot OutVolume = new CGModuleOutputSlot();

        public int Resolution = 50;
        public bool Optimize = true;
        public bool CrossOptimize = true;
        public bool CrossHardEdges;
        public bool CrossIncludeControlPoints;
        public float AngleThreshold = 10f;
        public float From;
        public float To = 1f;
        public float Length;
    }

    public class BuildVolumeMesh : CGModule
    {
        public CGModuleInputSlot InVolume = new CGModuleInputSlot();
        public CGModuleOutputSlot OutVMesh = new CGModuleOutputSlot();

        public List<Material> Materials = new List<Material>();

        public void SetMaterial(int index, Material mat)
        {
            while (Materials.Count <= index)
            {
                Materials.Add(null);
            }
            Materials[index] = mat;
        }
    }

    public class CreateMesh : CGModule
    {
        public CGModuleInputSlot InVMeshArray = new CGModuleInputSlot();

        public UnityEngine.Rendering.ShadowCastingMode CastShadows = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool ReceiveShadows = true;
        public CGColliderEnum Collider = CGColliderEnum.Mesh;
    }
}
