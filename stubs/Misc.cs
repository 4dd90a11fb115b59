// Small plain stand-ins for plug-ins the scripts name but barely use.

// Stand-in for Cinemachine's virtual camera: only the lens Dutch (roll) angle CarMgr sets.
namespace Cinemachine
{
    public struct LensSettings
    {
        public float Dutch;
    }

    public class CinemachineVirtualCamera : UnityEngine.MonoBehaviour
    {
        public LensSettings m_Lens;
    }
}

// Stand-in for Firebase Analytics: the scripts only import the namespace.
namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
    }
}

// Stand-in for the day-and-night lighting controller: a plain MonoBehaviour the shop holds.
public class DayAndNightControl : UnityEngine.MonoBehaviour
{
}
