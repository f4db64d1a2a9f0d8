using UnityEngine;

public class ScenarioController : MonoBehaviour {
	
	#region Class
	/// <summary>
	/// This is an empty type with no members.
	/// </summary>
	public class  ScenarioAction
	{
		
	}
	
	#endregion
	
	#region MonoBehaviour methpods
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	#endregion
}
