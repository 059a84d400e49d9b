/*
 * Sets the Animator's State parameter from animationState on start, and on space either quits
 * (when endGame is set) or loads the next level by index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChooseAnimation : MonoBehaviour {

    public int animationState;
    public bool endGame = false;

    // Use this for initialization
    void Start () {
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            Application.RequestUserAuthorization(UserAuthorization.WebCam);
        }

        // The Animator on the same object receives animationState through its integer parameter
        // named State.
        GetComponent<Animator>().SetInteger("State", animationState);
    }

    // Update is called once per frame
    void Update () {
	    if (Input.GetKeyDown("space")) {
            if(endGame)
              Application.Quit();
            else
              Application.LoadLevel(Application.loadedLevel + 1);
        }
	}
}
