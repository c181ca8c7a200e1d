/*
 * Fetches a named asset's raw bytes by calling getUnityAssets on the current Android activity
 * through JNI, so it runs only in an Android player.
 */
using UnityEngine;

public class BookAssetInterface : MonoBehaviour {

    public static byte[] LoadAssetFromBook(string assetName)
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            return activity.Call<byte[]>("getUnityAssets", assetName);
    }
}
