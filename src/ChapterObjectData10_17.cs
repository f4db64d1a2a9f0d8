/*
 * Holds, for one chapter, the Resources prefab to spawn and the scenario part after which it may
 * be dropped. LoadChapterObject instantiates the prefab and caches its controller;
 * UnloadChapterObject or CheckUnloadState destroys the instance and asks ChaptersManager to free
 * unused resources.
 */
using UnityEngine;

[System.Serializable]
public class ChapterObjectData10_17
{
	[ResourceFile(resourcesFolderPath = "Chapters/ChaptersObjects/")]
	[SerializeField]
	private string resourcesObjectName;
	[SerializeField]
	private SceneController.EScenarioPart unloadAfterScenarioPart;

	private GameObject loadedChapterobject;
	private BaseScenario10_17Controller chapterScenarioController;

	public BaseScenario10_17Controller LoadChapterObject(Transform parent)
	{
		if (chapterScenarioController != null)
		{
			return chapterScenarioController;
		}

		// The path prefix must match the ResourceFile folder above. Resources.Load returns null
		// for an unknown name.
		loadedChapterobject = GameObject.Instantiate(Resources.Load("Chapters/ChaptersObjects/" + resourcesObjectName) as GameObject, parent);
		chapterScenarioController = loadedChapterobject.GetComponent<BaseScenario10_17Controller>();

		return chapterScenarioController;
    }

	public void UnloadChapterObject()
	{
		if (loadedChapterobject != null)
		{
			GameObject.Destroy(loadedChapterobject);
			ChaptersManager.UnloadUnusedResources();
        }
	}

	public void CheckUnloadState(SceneController.EScenarioPart scenarioPart)
	{
		// Enum values compare by declaration order, so any part declared at or after
		// unloadAfterScenarioPart triggers the unload.
		if (loadedChapterobject != null && unloadAfterScenarioPart <= scenarioPart)
		{
			GameObject.Destroy(loadedChapterobject);
			ChaptersManager.UnloadUnusedResources();
		}
	}
}
