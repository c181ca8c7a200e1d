/*
 * Drives the golem scene through a static instance. On start it slides this model to a local y of
 * -4.82 over 3 through a coroutine and starts the scene music. Other scripts then call it to pulse
 * animator flags, play sounds and fire bullets. Every sound checks the mute flag that
 * NativeListener stores, except in the editor, where sound always plays.
 */
using System.Collections;
using UnityEngine;

public class GolemController : MonoBehaviour {
    
    private Animator animator;

    public static GolemController instance;

    public AudioSource aSourceSceneMusic;
    public AudioSource aSource;

    public AudioClip[] shootClips;
    public AudioClip knifeClip;

    public GameObject bullet;
    public Transform bulletPosition;
    public ParticleSystem pSystem;

    void Awake () {
        instance = this;
        animator = GetComponent<Animator>();
    }
	
	void Start () {
        Vector3 targetPosition = transform.localPosition;
        targetPosition.y = -4.82f;
        StartCoroutine(transform.LocalMoveToThroughTime(targetPosition, 3, Easing.Linear, null));

        if (Application.isEditor || !NativeListener.instance.IsMuted())
        {
            aSourceSceneMusic.Play();
        }

    }

    public void PlayAnimation(string animName) {
        // The flag is set now and cleared by Stop 0.1 seconds later, so a bool parameter acts as a
        // one-shot pulse.
        animator.SetBool(animName,true);
        StartCoroutine(Stop(animName));
    }

    private IEnumerator Stop(string animName)
    {
        yield return new WaitForSeconds(0.1f);
        animator.SetBool(animName, false);
    }

    public void PlayShootSound()
    {
        if (Application.isEditor || !NativeListener.instance.IsMuted())
        {
            aSource.PlayRandomClip(shootClips);
        }
    }

    public void PlayKnifeSound() {
        if (Application.isEditor || !NativeListener.instance.IsMuted())
        {
            aSource.PlayClip(knifeClip);
        }
    }

    public void Shoot()
    {
        PlayShootSound();
        // The bullet faces along -right of bulletPosition and is pushed that way with force 2500,
        // then destroyed after 5 seconds whatever it hits.
        GameObject firedBullet = Instantiate(bullet, bulletPosition.position, Quaternion.LookRotation(-bulletPosition.right)) as GameObject;
        Rigidbody rb = firedBullet.GetComponent<Rigidbody>();
        rb.AddForce(-bulletPosition.right * 2500);
        Destroy(firedBullet, 5);
        pSystem.Play();
    }
}
