using UnityEngine;
using DG.Tweening;

/// <summary>
/// Adds a small random tilt around x in repeated 0.1 s tweens while keeping the current heading.
/// </summary>
public class CarRun : MonoBehaviour {

	bool shake;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		if (shake)
        {
            return;
        }
		// Set before the tween starts so only one shake runs at a time; onComp clears it when the
		// tween ends.
		shake = true;
		transform.DOLocalRotate(new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), transform.localEulerAngles.y, 0),0.1f).onComplete = onComp;
	}

	void onComp()
    {
		shake = false;
	}
}
