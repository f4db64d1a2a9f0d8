/*
 * Attributes that only carry data for editor code, with no logic of their own. The scene-search
 * settings in BaseSceneObjectAttribute are shared by three marker subclasses, and
 * AudioResourcesFile presets its folder.
 */
using System;
using UnityEngine;

public class SceneObjectAttribute : PropertyAttribute
{
  public System.Type typeOfTheComponent;
  public System.Type withInterface;
}

public class BaseSceneObjectAttribute : PropertyAttribute
{
  public bool childOfThisObject = false;
  public string tag = "";
  public string parent = "";
  public bool searchInAllParents = true;
  public string nameContains = "";
}

public class SceneSkeleton : BaseSceneObjectAttribute {

}
public class SceneSkeletonWrapper : BaseSceneObjectAttribute{}
public class SceneSpeechBubble : BaseSceneObjectAttribute{}

public class ResourceFile : PropertyAttribute
{
  public string resourcesFolderPath;
}

public class AudioResourcesFile : ResourceFile
{
  public AudioResourcesFile() {
    // Fixes the folder for audio fields. The base class leaves resourcesFolderPath unset unless a
    // value is given.
    resourcesFolderPath = "Sounds";
  }
}




public class GetComponentInEditor : PropertyAttribute
{
  public System.Type componentType;

  public bool showInEditor = false;
  public bool showNullFieldLabel = true;

}
