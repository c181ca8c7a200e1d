/*
 * Pulses this object's scale toward 0.1 larger on each axis than its Awake size, through a linear
 * ping-pong coroutine given int.MaxValue and 2f.
 */
using UnityEngine;

public class LoadingAnimation : MonoBehaviour {

    private Transform t;
    private Vector3 startingScale;

    void Awake()
    {
        t = transform;
        startingScale = t.localScale;
    }

    void Start () {
       StartCoroutine(t.ScaleByTypePingPong(new Vector3(startingScale.x + 0.1f, startingScale.y + 0.1f, startingScale.z + 0.1f),int.MaxValue,2f, Easing.Linear, null));
	}
}
