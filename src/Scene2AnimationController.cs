/*
 * Drives the second scene's ground rotation and camera. It shows the ship details on a Spine
 * event, starts the camera zoom and move after the first completed ground animation, and slows the
 * background over about four seconds.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class Scene2AnimationController : MonoBehaviour
{
    [StringOptionsContainer(dataField = "dataField")]
    public string cameraZoomAnimation;

    [StringOptionsContainer(dataField = "dataField")]
    public string cameraMoveAnimation;

    public GameObject jalbenor;
    SkeletonAnimation groundSkeleton;
    public Scene2Controller scene2Env;
    public GameController gameController;
    public GameObject shipDetails;
    float _timeToDecreaseBackground = 4.1f;
    bool _needDecreaseBackground = true;

    // Use this for initialization
    void Start()
    {
        groundSkeleton = gameObject.GetComponent<SkeletonAnimation>();
        // Both handlers unsubscribe themselves, so each reacts only once.
        groundSkeleton.state.Complete += RotateAnimationFinished;
        groundSkeleton.state.Event += ShowShipDetail;
    }

    void ShowShipDetail(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (e.Data.Name.Equals("podmena"))
        {
            groundSkeleton.state.Event -= ShowShipDetail;
            shipDetails.SetActive(true);
        }
    }

    /// <summary>
    /// The first Complete from any track stops the listener. It then starts the zoom and move
    /// camera animations together, and only the move reports completion to scene2Env.
    /// </summary>
    void RotateAnimationFinished(Spine.AnimationState state, int trackIndex, int loop)
    {
        groundSkeleton.state.Complete -= RotateAnimationFinished;
        
        CameraAnimation.instance.PlayAnimation(cameraZoomAnimation, false, null);

        CameraAnimation.instance.PlayAnimation(cameraMoveAnimation, false, scene2Env.CameraAnimateComplete);
    }

    /// <summary>
    /// For the first 4.1 seconds it passes each frame's deltaTime to the background speed change,
    /// then sets the coefficient to 0.1 once and stops.
    /// </summary>
    void ChangeBackgroundSpeed()
    {
        if (!_needDecreaseBackground)
        {
            return;
        }

        _timeToDecreaseBackground -= Time.deltaTime;
        if (_timeToDecreaseBackground <= 0)
        {
            BackgroundInstances.SetSpeedCoefficient(0.1f);
            _needDecreaseBackground = false;
        }
        else if (_timeToDecreaseBackground > 0)
        {
            BackgroundInstances.ChangeBackgroundSpeedCoefficient(Time.deltaTime);
        }
    }

    // Update is called once per frame
    void Update()
    {
        ChangeBackgroundSpeed();
    }
}
