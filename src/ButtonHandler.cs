/*
 * Routes UI button clicks to the ChampionController according to each button's type. For its
 * lifetime it subscribes to SceneController.championLoad, caching the controller that announces
 * itself and showing or hiding the button by how many skins or states that controller has. A click
 * with no cached controller falls back to searching the scene.
 */
using UnityEngine;

public class ButtonHandler : MonoBehaviour {
    public ButtonType handlerType;

    private ChampionController championController;

    void Awake() {
        SceneController.championLoad += OnCharacterLoad;
    }

    void OnDestroy() {
        SceneController.championLoad -= OnCharacterLoad;
    }

    void OnClick() {
        if (!championController) {
            championController = FindObjectOfType<ChampionController>();
            // With no controller in the scene, the click is ignored.
            if (!championController) return;
        }
        switch (handlerType) {
        case ButtonType.Next:
            Debug.Log("next button");
            championController.PlayNextAnimation();
            break;

        case ButtonType.Previous:
            Debug.Log("previous button");
            championController.PlayPreviousAnimation();
            break;

        case ButtonType.Repeat:
            Debug.Log("play button");
            championController.RepeatAnimation();
            break;

        case ButtonType.ChangeSkin:
            Debug.Log("change skin button");
            championController.SetNextSkin();
            break;

        default:
            break;
        }
    }

    void OnCharacterLoad(ChampionController cc) {
        championController = cc;
        switch (handlerType) {
        case ButtonType.ChangeSkin:
            // Skin cycling is only offered when there is a second skin to switch to.
            this.gameObject.SetActive(championController.skins.Length > 1);
            break;

        case ButtonType.Next:
        case ButtonType.Previous:
        case ButtonType.Repeat:
            // Index 0 of allStates is never cycled to, so these buttons need at least two entries
            // to have anything to play.
            this.gameObject.SetActive(championController.allStates.Length > 1);
            break;

        default:
            break;
        }
    }
}
