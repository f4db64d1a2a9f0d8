/*
 * Fades the logo in, then loads scene build index 1 additively. When that scene arrives, it
 * destroys its AudioListener, fades both logo sprites out and destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogoScript : MonoBehaviour
{
    public SpriteColorAnimation screenBlackOut;
    public SpriteColorAnimation logoColorAnimation;
    public SpriteColorAnimation logoWindowsColorAnim;
    public AudioListener audioListener;
    public float logoFadeOutTIme = 0.25f;


    void Awake()
    {
        logoColorAnimation.Init();
        logoWindowsColorAnim.Init();
        logoColorAnimation.SetFromColor();
        logoWindowsColorAnim.SetFromColor();

        logoColorAnimation.Animate(2f, true, () =>
        {
            // The handler is subscribed before LoadScene so the load event for scene 1 cannot pass
            // unhandled.
            SceneManager.sceneLoaded += SceneLoaded;
            SceneManager.LoadScene(1, LoadSceneMode.Additive);
        });
    }

    private void SceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // Loads of other scenes are ignored and leave the handler subscribed. It unsubscribes on
        // the first load of index 1.
        if(scene.buildIndex == 1)
        {
            SceneManager.sceneLoaded -= SceneLoaded;

            Destroy(audioListener);

            TimersManager.AddTimer(1f, () =>
            {
                // Both animations are set to last logoFadeOutTIme without the curve before they
                // run again. Only the main logo's completion destroys the object.
                logoColorAnimation.animationTime = logoFadeOutTIme;
                logoColorAnimation.useCurve = false;

                logoWindowsColorAnim.animationTime = logoFadeOutTIme;
                logoWindowsColorAnim.useCurve = false;

                logoWindowsColorAnim.Animate(null, false);
                logoColorAnimation.Animate(() => {

                    
                    Destroy(gameObject);

                }, false);
            });
        }
    }

    void Update()
    {

    }
}
