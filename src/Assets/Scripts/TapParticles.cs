/*
 * Spawns a copy of the tap-particle prefab wherever the player presses and destroys it after 2
 * seconds. It uses the mouse in the Windows and macOS editors and every new touch elsewhere.
 * TapTuto instead spawns one on a given transform.
 */
using UnityEngine;

public class TapParticles : MonoBehaviour
{

   
    public Transform prefabTapParticles;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Tap(Input.mousePosition);
            }
        }
        else
        {
            if (Input.touchCount > 0)
            {
                // Each touch that began this frame spawns its own effect, so a multi-finger tap
                // gives several.
                for (int i = 0; i < Input.touchCount; i++)
                {
                    //确定手指状态
                    Touch touch = Input.GetTouch(i);
                    //当手指在上并且状态为开始时，进入判断语句
                    if (touch.phase == TouchPhase.Began)
                    {
                        Tap(touch.position);
                    }
                }
            }
        }
    }

    private void Tap(Vector3 pTouchPos)
    {
        var t = Instantiate(prefabTapParticles) as Transform;
        // The screen position has z 0, so the effect is placed at the camera's own depth.
        t.position = Camera.main.ScreenToWorldPoint(pTouchPos);
        Destroy(t.gameObject, 2);
    }

    public void TapTuto (Vector3 touchPos, Transform parentGo)
    {
        // Placement comes from parentGo alone: the copy is parented to it and moved onto its
        // position.
        var t = Instantiate(prefabTapParticles, parentGo) as Transform;
        t.position = parentGo.position;
        Destroy(t.gameObject, 2);
    }
}
