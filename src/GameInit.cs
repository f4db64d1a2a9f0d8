/*
 * Starts shared services when its scene awakes: saved data and chapter loading first, then Play
 * Services, in-app purchases and Steam. Last, it loads the background camera and main menu prefabs
 * from Resources.
 */
using UnityEngine;

public class GameInit : MonoBehaviour {

	[SerializeField]
	[GetComponentInEditor]
	private GameController firstSceneController;
    [SerializeField]
    private ChaptersManager chaptersLoadingManger;

    private const string BACKGROUND_FILE_NAME = "Background/BackgroundCamera";
    private const string MAIN_MENU_PREFAB = "MainMenu";

    private void Awake()
	{
        SavedData.Init();
        chaptersLoadingManger.Init();

        Native.PlayServices.Init();
        IAPController.Init();
        SteamManager.Init();

        // The background object survives scene loads, so re-entering this scene finds mainInstance
        // already set and skips a second copy. The main menu is likewise created only while
        // MainMenuController.instance is null.
        if (BackgroundInstances.mainInstance == null)
        {
            GameObject backgroundCamera = Instantiate(Resources.Load<GameObject>(BACKGROUND_FILE_NAME));
            backgroundCamera.GetComponent<BackgroundInstances>().Init();
        }

        if (MainMenuController.instance == null)
        {
            GameObject mainMenu = Instantiate(Resources.Load<GameObject>(MAIN_MENU_PREFAB));
            mainMenu.GetComponent<MainMenuController>().Init();
        }
    }
}
