/*
 * Exposes two shared materials through a static instance set in Awake.
 */
using UnityEngine;

public class Data : MonoBehaviour {
	public static Data instance;

	public Material standardMat;
	public Material transparentMat;

	void Awake() {
		instance = this;
	}
}
