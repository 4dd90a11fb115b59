/*
 * At start, each of these objects is randomly hidden about half the time; a kept one may get a
 * random tilt, then a random height stretch and shift.
 */
using UnityEngine;

public class CubeBuild : MonoBehaviour {

	// Use this for initialization
	void Start () {
		if (Random.Range (0, 1000) < 500) {
		
			this.gameObject.SetActive (false);

		} else {
		
			this.gameObject.SetActive (true);

			transform.localPosition += new Vector3 (0f, 0f, 0f);

			// The integer draw runs from 1 to 99, so 19 of the 99 values tilt the object.
			if (Random.Range (1, 100) < 20) {
			
				transform.localEulerAngles = new Vector3 (Random.Range (-30, 30), Random.Range (-30, 30), Random.Range (-30, 30));

			}


			transform.localScale = new Vector3 (transform.localScale.x , transform.localScale.y+ Random.Range(-5,20), transform.localScale.z);
			transform.localPosition = new Vector3 (transform.localPosition.x , transform.localPosition.y+ Random.Range(-5,5), transform.localPosition.z);
		
		}

	}

}
