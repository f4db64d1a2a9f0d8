/*
 * Asset that lists sound names with their resource paths, plus per-name volume overrides.
 * SoundManager loads it once, resolves names through getFilesMap and reads the overrides when
 * playing a clip by name.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "SoundFilesPathsData.asset", menuName ="Sound Files Paths Scriptable Obj")]
public class SoundFilesPathsData : ScriptableObject {
    
    public FilePath[] filesPaths;
    public OverriddenVolume[] soundsWithOverriddenVolume;

    [System.Serializable]
    public class FilePath {
        public string fileName;
        public string filePath;

        public FilePath(string fileName, string filePath) {
            this.fileName = fileName;
            this.filePath = filePath;
        }
    }

    [System.Serializable]
    public class OverriddenVolume {
        [StringOptionsContainer]
        public string soundFileName;
        [Range(0f, 1f)]
        public float volume;
    }

    /// <summary>
    /// Builds a new dictionary on every access; SoundManager reads it once in its constructor. A
    /// duplicate fileName makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public Dictionary<string, string> getFilesMap {
        get {
            Dictionary<string, string> res = new Dictionary<string, string>(filesPaths.Length);
            for (int i = 0; i < filesPaths.Length; ++i) {
                res.Add(filesPaths[i].fileName, filesPaths[i].filePath);
            }
            return res;
        }
    }

    /// <summary>
    /// Also rebuilt on each access. The order matches filesPaths, and duplicate names are kept.
    /// </summary>
    public string[] getEnumValues {
        get {
            string[] res = new string[filesPaths.Length];
            for (int i = 0; i < res.Length; ++i) {
                res[i] = filesPaths[i].fileName;
            }
            return res;
        }
    }
}
