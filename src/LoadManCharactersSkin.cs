/*
 * In Awake, applies the skin index saved under "SelectedMan" (0 if unset) to every listed
 * CustomSkin, then removes this component.
 */
using UnityEngine;

public class LoadManCharactersSkin : MonoBehaviour
{
    [SceneObject(typeOfTheComponent=typeof(CustomSkin))]
    public CustomSkin[] mansOnScene;

    void Awake()
    {
        int skinIndex = PlayerPrefs.GetInt("SelectedMan", 0);

        foreach(var man in mansOnScene)
        {
            man.SetSkinByIndex(skinIndex, null);
        }

        Destroy(this);
    }
}
