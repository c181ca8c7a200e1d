/*
 * Persistent single object that lets outside calls control the Unity side and reports back to the
 * host Android activity. Its public methods set orientation and mute, control the champion's
 * animation and skin, load a champion scene from asset bundles, and clear the scene. Outgoing
 * notices go through AndroidSendMessage. SceneController's mask covers the view while scenes
 * change and is hidden once a champion is placed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class NativeListener : MonoBehaviour {
    private Transform sceneTransform;
    private ChampionController championController;
    
    private static NativeListener _instance;
    /// <summary>
    /// Returns the existing listener, finding one in the scene or creating a _NativeListener object
    /// if none exists.
    /// </summary>
    public static NativeListener instance {
        get {
            if (!_instance) {
                _instance = FindObjectOfType(typeof(NativeListener)) as NativeListener;
                if (!_instance) {
                    GameObject go = new GameObject("_NativeListener");
                    _instance = go.AddComponent<NativeListener>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// __Internal binds to a native function linked into the app itself; showAdvert skips the call
    /// in the editor.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void _showAdvert();

    public static void showAdvert()
    {
        if (!Application.isEditor)
            _showAdvert();
    }

    void Awake () {
        // The count includes this object, so more than one means another listener already exists
        // and this copy removes itself.
        NativeListener[] objs = FindObjectsOfType<NativeListener>();
		if (objs.Length > 1) {
			Destroy(gameObject);
			return;
		}
        DontDestroyOnLoad(this);		
	}

    public void HideMask() {
        if (SceneController.instance)
        {
            SceneController.instance.HideMask();
        }
    }

    public void SetScreenOrientation(string newOrientation)
    {
        switch (newOrientation)
        {
            // Unknown names leave the orientation unchanged; the landscape names map crosswise, so
            // Landscape-Left sets LandscapeRight.
            case "Portrait-Up":
                Screen.orientation = ScreenOrientation.Portrait;
                break;
            case "Portrait-Down":
                Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                break;
            case "Landscape-Left":
                Screen.orientation = ScreenOrientation.LandscapeRight;
                break;
            case "Landscape-Right":
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                break;
        }
    }

	void Update () {
		// Unity reports the Android back button as the Escape key.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			Debug.Log("Android back button is pressed");
            // The mask, where the scene has one, covers the view before the host handles the back
            // press.
            if (SceneController.instance)
                SceneController.instance.ShowMask();
            AndroidSendMessage("onUnityBackPressed");
		}
	}

    public void CleanUp()
    {
        Debug.Log("CleanUp started");
        if (SceneController.instance)
        {
            Debug.Log("Creating mask");
            SceneController.instance.ShowMask();
        }
        StartCoroutine(_CleanUp());
    }

    IEnumerator _CleanUp()
    {
        Debug.Log("Started loading empty scene");
        AsyncOperation asyncOperation = Application.LoadLevelAsync("main");
        while (!asyncOperation.isDone)
        {
            yield return null;
        }
        // Runs after the new scene has loaded, when the old scene's assets are no longer
        // referenced.
        Resources.UnloadUnusedAssets();
        Debug.Log("Finished loading empty scene");
        yield return new WaitForSeconds(0.1f);

        // The host is told only after the load, the unload and a further 0.1-second wait.
        AndroidSendMessage("onCleanUpFinish");
    }

    private void AndroidSendMessage(string message)
    {
        // Calls the no-argument Java method named by message on the class's static
        // currentActivity; the using blocks release both Java references.
        using (AndroidJavaClass javaClass = new AndroidJavaClass("com.galribex.lol3dbook.ChampionModelActivity"))
        {
            using (AndroidJavaObject java_obj = javaClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                java_obj.Call(message);
            }
        }
    }

    #region Champions

    public void StopAnimation()
    {
        Debug.Log("Trying to stop animation");
        // The controller is found once and cached; if none exists the call does nothing.
        if (!championController)
        {
            championController = FindObjectOfType<ChampionController>();
            if (!championController)
                return;
        }
        Debug.Log("Stoping animation");
        championController.SetAnimationSpeed(0);
    }

    public void PlayAnimation()
    {
        Debug.Log("Trying to play animation");
        if (!championController)
        {
            championController = FindObjectOfType<ChampionController>();
            if (!championController)
                return;
        }
        Debug.Log("Playing animation");
        championController.SetAnimationSpeed(1);
    }

    public void ChangeSkin(string objName)
    {
        Debug.Log("ChangeSkin: "+ objName);
        if (!championController)
        {
            championController = FindObjectOfType<ChampionController>();
            if (!championController)
                return;
        }
        // objName is only logged; the controller picks the next skin itself.
        championController.SetNextSkin();
    }

    #endregion

    #region SceneLoad

    public void LoadSceneAsync(string champion)
    {
        StartCoroutine(LoadChampion(champion));
    }

	private IEnumerator LoadChampion(string champion) {
		string level = "ChampionPlatform";
		// For champion foo the bundle path is champions/foo_prefab, and the prefab inside is named
		// foo_prefab.
		byte[] sceneAsset = BookAssetInterface.LoadAssetFromBook("scenes/" + level);
		byte[] championAsset = BookAssetInterface.LoadAssetFromBook("champions/" + champion + "_prefab");

		//Load first level
		AssetBundleCreateRequest levelRequest = AssetBundle.CreateFromMemory(sceneAsset);
		while (!levelRequest.isDone) {
			yield return null;
		}
		levelRequest.assetBundle.LoadAll();

		//Load character from level bundle
		AssetBundleCreateRequest championRequest = AssetBundle.CreateFromMemory(championAsset);
		while (!championRequest.isDone) {
			yield return null;
		}
		UnityEngine.Object championObject = championRequest.assetBundle.Load(champion + "_prefab");

		//Create level
		AsyncOperation loadLevel = Application.LoadLevelAsync(level);
		while (!loadLevel.isDone) {
			yield return null;
		}
        
		// Unload(false) frees the bundle but keeps objects already loaded from it; the champion
		// bundle is released only after its prefab is instantiated.
		levelRequest.assetBundle.Unload(false);

		//Create hero
        instantiateHero(Instantiate(championObject) as GameObject);
		championRequest.assetBundle.Unload(false);
	}

    private void instantiateHero(GameObject hero)
    {
        // A destroyed transform from an earlier scene also tests false, so the Spawner-tagged
        // object is looked up again after each level load.
        if (!sceneTransform)
        {
            GameObject spawner = GameObject.FindGameObjectWithTag("Spawner");
            sceneTransform = spawner.transform;
            if (!sceneTransform)
                return;
        }

        if (sceneTransform.childCount > 0)
        {
            // Removes any previous hero; Destroy takes effect at the end of the frame, so the loop
            // can keep enumerating.
            foreach (Transform child in sceneTransform)
            {
                Destroy(child.gameObject);
            }
        }
        
        hero.transform.parent = sceneTransform;
        HideMask();
    }

    #endregion

    #region Sound

    public void SetMute(string mute)
    {
        // Any value other than the exact string true stores 0, meaning unmuted.
        PlayerPrefs.SetInt("ApplicationMute",mute == "true"?1:0);
    }

    public bool IsMuted()
    {
        // An unset key reads as 0, so sound is on by default.
        return PlayerPrefs.GetInt("ApplicationMute", 0) == 0 ? false : true;
    }

    #endregion

    #region 3DModel

    public void Load3DModel(string objName)
    {
        if(ObjReader.use != null)
        {
            ObjReader.use.ConvertFile(objName, true, Data.instance.standardMat,Data.instance.transparentMat);
        }
        else
        {
            Debug.Log("ObjReader does not exist!");
        }
    }

    #endregion
}
