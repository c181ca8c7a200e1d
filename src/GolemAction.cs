/*
 * Click handler that pulses the GolemController animator flag named animName.
 */
using System;
using UnityEngine;

public class GolemAction : MonoBehaviour {

    public string animName = String.Empty;

    private void OnClick()
    {
        GolemController.instance.PlayAnimation(animName);
    }
}
