using UnityEngine;

/// <summary>
/// One car model: its body renderer, front wheels and drift effects. A controller (CarMgr or
/// CarMgrAI) selects it to drive it.
/// </summary>
public class CarData : MonoBehaviour
{
    public Renderer body;
    public GameObject wheelFL;
    public GameObject wheelFR;
    public GameObject[] effectCar;
    public GameObject effectSmoke;

    /// <summary>
    /// Puts the car under the controller, at its origin, and shows it.
    /// </summary>
    public void Select(MonoBehaviour controller)
    {
        transform.SetParent(controller.transform, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        gameObject.SetActive(true);
    }

    public void UnSelect()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ends the drift effects, as when the car comes to rest.
    /// </summary>
    public void Stop()
    {
        for (int i = 0; i < effectCar.Length; i++)
        {
            effectCar[i].SetActive(false);
        }
        effectSmoke.SetActive(false);
    }
}
