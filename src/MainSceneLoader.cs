/*
 * Loads the main scene from bytes supplied by the host Android activity, then tells the host the
 * engine is ready. The coroutine builds an asset bundle from those bytes and loads it. It then
 * opens the main level and finally removes this component.
 */
using System.Collections;
using UnityEngine;

public class MainSceneLoader : MonoBehaviour {

	private static string SCENE_NAME = "main";

	public void Start() {
		StartCoroutine(LoadMainLevel());
	}

	private IEnumerator LoadMainLevel() {
		// Keeps this component alive across the level load so the coroutine can finish and send
		// the notice.
		DontDestroyOnLoad(this);
		//Load main level
		byte[] mainSceneAsset = GetAssetsFromBook("scenes/" + SCENE_NAME);
		AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(mainSceneAsset);
		while (!request.isDone) {
			yield return null;
		}
		request.assetBundle.LoadAll();

		AsyncOperation operation = Application.LoadLevelAsync(SCENE_NAME);
		while (!operation.isDone) {
			yield return null;
		}

		SendEngineIsLoadedMessage("unityEngineIsLoaded");

		Destroy(this);
	}

	private byte[] GetAssetsFromBook(string assetsName) {
		AndroidJavaObject activity = GetAndroidActivity();
		return activity.Call<byte[]>("getUnityAssets", assetsName);
	}

	private void SendEngineIsLoadedMessage(string method) {
		AndroidJavaObject activity = GetAndroidActivity();
		activity.Call("unityEngineIsLoaded");
	}

	private AndroidJavaObject GetAndroidActivity() {
		AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		return unity.GetStatic<AndroidJavaObject>("currentActivity");
	}
}
