/*
 * On wide screens, those with aspect (width / height) of at least 2.15, the local position is
 * shifted once by moveBy. A 19.5:9 screen (about 2.17) shifts; 16:9 (about 1.78) does not.
 */
using UnityEngine;

public class MoveOnIPhoneX : MonoBehaviour
{
    public Vector2 moveBy;

    void Start()
    {
        float aspect = Camera.main.aspect;
        if (aspect >= 2.15f)
            this.transform.localPosition += new Vector3(moveBy.x, moveBy.y, 0);
    }
}
