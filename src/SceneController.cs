/*
 * Holds per-scene camera and mask state behind a static instance. Awake caches the orbit camera's
 * starting local pose. ResetCamera puts that pose back before assigning a new target, because
 * assigning the target makes the orbit controller read its angles from the current rotation.
 * ShowMask and HideMask toggle the black cover object.
 */
using UnityEngine;
using System;

public class SceneController : MonoBehaviour {

    public MouseOrbitController mouseOrbitController;
    private Vector3 cachedCameraPosition;
    private Quaternion cachedCameraRotation;
    public GameObject blackMask;

    public static SceneController instance;

    /// <summary>
    /// Raised through OnCharacterLoad with the loaded champion's controller; nothing happens when
    /// there are no subscribers.
    /// </summary>
    public static event Action<ChampionController> championLoad;

    public static void OnCharacterLoad(ChampionController cc)
    {
        if (championLoad != null)
            championLoad(cc);
    }

    void Awake()
    {
        instance = this;
        if (!mouseOrbitController)
            mouseOrbitController = FindObjectOfType<MouseOrbitController>();

        cachedCameraPosition = mouseOrbitController.transform.localPosition;
        cachedCameraRotation = mouseOrbitController.transform.localRotation;
    }

    void Start () {
	
	}

    public void ResetCamera(Transform target)
    {
        mouseOrbitController.transform.localPosition = cachedCameraPosition;
        mouseOrbitController.transform.localRotation = cachedCameraRotation;

        mouseOrbitController.target = target;
    }

    public void ShowMask()
    {
        blackMask.SetActive(true);
    }

    public void HideMask()
    {
        blackMask.SetActive(false);
    }
}
