/*
 * Builds a debug overlay from a Resources prefab and keeps it across scene loads. Awake wires a
 * show/hide button, a time-scale slider, a dropdown of scenes by build index and a dropdown of
 * objects tagged "Scene", and Start binds the sound toggle to SoundManager. A load either runs the
 * blackout animation first or starts a stopwatch, and OnSceneLoaded logs the stopwatch time.
 * Changing game scene turns off one active tagged object and turns on the selected one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.SceneManagement;

public class DebugController : MonoBehaviour {

  TweenPosition tweenPosition;
  public SpriteColorAnimation screenBlackout;
  public Toggle soundToggle;
  public Slider timeScaleSlider;
  public Text timeScaleText;
  public Button showHideBtn;
  public Button loadScene;
  public Dropdown selectSceneDropDown;
  [Header("Game scene on current unity scene selection")]
  public Dropdown gameSceneDropDown;
  public Button changeGameSceneBtn;
  Stopwatch stopWatch =new Stopwatch();
  GameObject[] gameScenes;
  bool debugMenuVisible;




//static
  const string RESOURCES_PATH = "DebugCanvas";
  /// <summary>
  /// Set only by Init, and checked there so that a second canvas is never created.
  /// </summary>
  static DebugController instance;
  public static void Init() {
    if (instance == null) {
      GameObject debugCanvas = Instantiate(Resources.Load<GameObject>(RESOURCES_PATH));
      instance = debugCanvas.GetComponentInChildren<DebugController>();
      // Awake has already run during Instantiate, so every listener is wired before instance is
      // set. Marking the root keeps the overlay and its sceneLoaded subscription alive across
      // loads.
      DontDestroyOnLoad(debugCanvas);
    }
  }
  void Awake() {
    SceneManager.sceneLoaded+=OnSceneLoaded;
    tweenPosition = GetComponent<TweenPosition>();
    showHideBtn.onClick.AddListener(ShowHideDebugMenu);
    timeScaleSlider.onValueChanged.AddListener(OnTimeScaleUpdate);
    selectSceneDropDown.ClearOptions();
    var numScenes = SceneManager.sceneCountInBuildSettings;

    var scenes = new List<string>();
    // Labels carry only the index, so option i is build index i. LoadUnityScene passes the
    // dropdown value straight to LoadScene on that basis.
    for (int i = 0; i < numScenes; i++) {
      scenes.Add("UnityScene " + i );
    }
    selectSceneDropDown.AddOptions(scenes);
    loadScene.onClick.AddListener(LoadUnityScene);
   

    // An alpha of 90/255 is applied to every Image under the dropdown, inactive children included,
    // to dim it.
    Color disabledColor = new Color(1f, 1f, 1f, 0.3529411764705882f);
    var images = selectSceneDropDown.GetComponentsInChildren(typeof(Image), true);
    Image image;
    foreach (var obj in images)
    {
      image = (Image)obj;
      image.color = disabledColor;
    }



    // FindObjectsOfTypeAll also returns inactive objects and loaded assets such as prefabs, so
    // tagged prefabs can end up in this list.
    gameScenes = Resources.FindObjectsOfTypeAll<GameObject>().Where(Obj => Obj.CompareTag("Scene")).ToArray();

    // The list is reused, so dropdown option i matches gameScenes[i], which ChangeGameScene
    // indexes by.
    scenes.Clear();
    foreach (GameObject gameScene in gameScenes)
    {
      scenes.Add(gameScene.name);
    }
    gameSceneDropDown.ClearOptions();
    gameSceneDropDown.AddOptions(scenes);
    changeGameSceneBtn.onClick.AddListener(ChangeGameScene);

 
    // disabled colors
    images = gameSceneDropDown.GetComponentsInChildren(typeof(Image), true);
    Image im;
    foreach (var obj in images)
    {
      im = (Image)obj;
      im.color = disabledColor;
    }



  }


  void Start () {
    // The value is inverted because the toggle shows sound on, while SoundManager stores whether
    // it is muted.
    soundToggle.isOn = !SoundManager.instance.isSoundMuted;
    soundToggle.onValueChanged.AddListener(SoundManager.ToggleMusicAndSounds);

  }
  void ShowHideDebugMenu() {
    debugMenuVisible = !debugMenuVisible;
    // The flag flips before the animation, so the first press passes true.
    tweenPosition.Animate(debugMenuVisible);
  }
  void OnTimeScaleUpdate(float sliderVal) {

    // A value of 0 pauses all scaled time, this overlay's tweens included if they use scaled time.
    Time.timeScale = sliderVal;
    timeScaleText.text = "TimeScale: "+sliderVal;

  }


  //load unity scene, 
  void LoadUnityScene() {
    // The blackout path never restarts the stopwatch, so no load time is logged for these loads.
    if (screenBlackout) {
      screenBlackout.Animate(() => { SceneManager.LoadScene(selectSceneDropDown.value); }, true);
    } else {
      stopWatch.Restart();
      SceneManager.LoadScene(selectSceneDropDown.value);
      //based on Value indexes dropdown and the build indexes of the scenes are the sam!!
    }
  }
  void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {

    // Only a load from the no-blackout path leaves it running, so other loads log nothing.
    if (stopWatch.IsRunning) {
      stopWatch.Stop();
      UnityEngine.Debug.Log(stopWatch.ElapsedMilliseconds + " Loaded: " + scene.name);
    }

  }

  void ChangeGameScene() {
    // gameScenes is filled once in Awake and never refreshed.
    if (gameScenes == null || gameScenes.Length == 0)
      return;
//activeing only one game scene at a time
    gameScenes.FirstOrDefault(obj => { if (obj.activeSelf) { obj.SetActive(false); return true; } return false; });
    // If the selected object is the one just switched off, this turns it back on.
    gameScenes[gameSceneDropDown.value].SetActive(true);

  }






}
