using UnityEngine;

public class FishStationWindowsController : MonoBehaviour 
{
    public ColorAnimation sunWindows;
    public ColorAnimation moonWindows;
    public ColorAnimation blackWindows;
    ColorAnimation currentWindows;

	/// <summary>
	/// Sun windows count as the initial look. The other two only get Init and keep whatever state
	/// it gives them.
	/// </summary>
	void Awake () 
    {
        currentWindows = sunWindows;
        sunWindows.Init();
        moonWindows.Init();
        blackWindows.Init();
	}

	void Start ()
    {
	}
	
    public void ShowSunWindows()
    {
        ShowWindows(sunWindows);
    }

    public void ShowMoonWindows()
    {
        ShowWindows(moonWindows);
    }

    public void ShowBlackWindows()
    {
        ShowWindows(blackWindows);
    }

    /// <summary>
    /// The incoming windows move in front (z 1) of the outgoing ones (z 2) while they fade in. The
    /// old set is disabled only once the animation ends; the set already shown stays as it is.
    /// </summary>
    void ShowWindows(ColorAnimation newWindows)
    {
        if (newWindows == currentWindows)
            return;
        currentWindows.transform.SetZLocalPos(2f);
        newWindows.transform.SetZLocalPos(1f);

        newWindows.Animate(()=>
        {
            currentWindows.gameObjCached.SetActive(false);
            currentWindows = newWindows;
        }, false);
    }
}
