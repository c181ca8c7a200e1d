/*
 * Drives a character's animation states and skins. On Start it announces itself to SceneController
 * and applies skin 0. Animation calls step through allStates from index 1 and cross-fade the
 * Animator. Skin calls either retexture every child renderer or replace a spawned model, whose
 * Animator then becomes the target. Clicks reported by MouseOrbitController start a random
 * animation when they hit this character.
 */
using System;
using UnityEngine;

[Serializable]
public class Skins {
    public SkinType type;
    public Texture2D texture;
    public GameObject model;

    public Skins(Texture2D texture) {
        type = SkinType.Tex2D;
        this.texture = texture;
    }

    public Skins(GameObject model) {
        type = SkinType.Model;
        this.model = model;
    }
}

public class ChampionController : MonoBehaviour {
    public string[] allStates;
    public Skins[] skins;

    public Animator animator;
    /// <summary>
    /// Passed to Animator.CrossFade as the transition length.
    /// </summary>
    public float animationTransitionSpeed = 0.01f;

    private int currentAnimationIndex;
    private int currentSkinIndex;
    private GameObject modelObject;

    void Awake() {
        // Starts at 1 because every cycling and random method skips index 0 of allStates.
        currentAnimationIndex = 1;
        currentSkinIndex = 0;
        if (!animator) animator = GetComponentInChildren<Animator>();
    }

    void Start() {
        SceneController.OnCharacterLoad(this);
        SetSkinByIndex(0);
    }

    void OnEnable() {
        MouseOrbitController.clickAction += OnClickAction;
    }

    void OnDisable() {
        MouseOrbitController.clickAction -= OnClickAction;
    }

    public void SetAnimationSpeed(float speed) {
        // This also reaches the Animator on a spawned skin model, since that model is parented
        // under this object.
        Animator[]	animators = gameObject.GetComponentsInChildren<Animator>();
        foreach (Animator anim in animators) {
            anim.speed = speed;
        }
    }

    public void PlayRandomAnimation() {
        // The upper bound is exclusive, giving an index in 1..Length-1.
        currentAnimationIndex = UnityEngine.Random.Range(1, allStates.Length);
        PlayAnimationWithIndex(currentAnimationIndex);
    }

    public void PlayNextAnimation() {
        currentAnimationIndex++;
        // With four states, stepping from 3 gives 4, which wraps to 1.
        if (currentAnimationIndex >= allStates.Length) {
            currentAnimationIndex = 1;
        }
        PlayAnimationWithIndex(currentAnimationIndex);
    }

    public void PlayPreviousAnimation() {
        currentAnimationIndex--;
        // With four states, stepping back from 1 gives 0, which wraps to 3.
        if (currentAnimationIndex < 1) {
            currentAnimationIndex = allStates.Length-1;
        }
        PlayAnimationWithIndex(currentAnimationIndex);
    }

    public void RepeatAnimation() {
        PlayAnimationWithIndex(currentAnimationIndex);
    }

    public void PlayAnimationWithIndex(int index) {
        if (index < 0 || index >= allStates.Length) {
            return;
        }
        animator.CrossFade(allStates[index], animationTransitionSpeed);
    }

    public void SetRandomSkin() {
        currentSkinIndex = UnityEngine.Random.Range(0, skins.Length);
        SetSkinByIndex(currentSkinIndex);
    }

    public void SetNextSkin() {
        currentSkinIndex++;
        if (currentSkinIndex >= skins.Length) {
            currentSkinIndex = 0;
        }
        SetSkinByIndex(currentSkinIndex);
    }

    public void SetPreviousSkin() {
        currentSkinIndex--;
        if (currentSkinIndex < 0) {
            currentSkinIndex = skins.Length-1;
        }
        SetSkinByIndex(currentSkinIndex);
    }

    public void SetSkinByIndex(int index) {
        if (index < 0 || index >= skins.Length) {
            return;
        }
        switch (skins [index].type) {
        case SkinType.Tex2D:
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers) {
                // Renderer.material returns this renderer's own material instance, so the shared
                // asset is left unchanged.
                r.material.SetTexture ("_MainTex", skins [index].texture);
            }	
            break;

        case SkinType.Model:
            // Only the previously spawned model is destroyed; the object's other children stay.
            if (modelObject) Destroy (modelObject);
            modelObject = Instantiate (skins[index].model) as GameObject;
            modelObject.transform.parent = transform;
            // Copies the prefab's local transform so the model sits relative to this object as
            // authored.
            modelObject.transform.localPosition = skins[index].model.transform.localPosition;
            modelObject.transform.localRotation = skins[index].model.transform.localRotation;
            modelObject.transform.localScale = skins[index].model.transform.localScale;
            // Later CrossFade calls go to the new model's Animator.
            animator = modelObject.GetComponent<Animator>();
            break;
        }
    }

    void OnClickAction(Transform t) {
        // Searches the clicked transform and its children, so clicking a parent of this character
        // also counts.
        ChampionController cc = t.GetComponentInChildren<ChampionController>();
        if (cc == this) {
            PlayRandomAnimation();
        }
    }
}
