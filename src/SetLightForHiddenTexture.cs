/*
 * Each frame copies the light's world position and forward vector into the renderer's shared
 * material, so every renderer using that material sees the change.
 */
using UnityEngine;

public class SetLightForHiddenTexture : MonoBehaviour 
{
	public Transform lightTransform;
	public Renderer lightedObjectRenderer;

	private Material materialInstance;

	// Use this for initialization
	void Start () 
	{
		materialInstance = lightedObjectRenderer.sharedMaterial;
	}
	void Update()
	{
		materialInstance.SetVector("_LightPos", lightTransform.position);
		materialInstance.SetVector("_LightDir", lightTransform.forward);
	}
}
