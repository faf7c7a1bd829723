/*
 * In the school edition, a balloon marked isDeactivating is switched off at start, and every
 * balloon moves to positionToTake's x while keeping its own y and z.
 */
using UnityEngine;

public class BallonManager : MonoBehaviour {

    public bool isDeactivating = false;
    public Transform positionToTake;

	void Start ()
    {
        if (FullVersionIAP.Instance.isSchoolEdition)
        {
            if (this.isDeactivating)
                this.gameObject.SetActive(false);
            this.transform.position = new Vector3(positionToTake.position.x, this.transform.position.y, this.transform.position.z);
        }
	}

    /// <summary>
    /// Repeats only the school-edition switch-off from Start and does not move the balloon again.
    /// </summary>
    public void RefreshBallons()
    {
        if (FullVersionIAP.Instance.isSchoolEdition && this.isDeactivating)
            this.gameObject.SetActive(false);
    }
}
