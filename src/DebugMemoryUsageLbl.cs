/*
 * Writes the profiler's allocated and reserved memory to a sibling Text every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;
public class DebugMemoryUsageLbl : MonoBehaviour
{

    Text textMesh;

    void Awake() {

        textMesh = GetComponent<Text>();
    }

    void Update() {
        // Integer division by 1024 twice gives truncated megabytes.
        textMesh.text = string.Format("Alloc:{0} Reserved:{1}", Profiler.GetTotalAllocatedMemory() / 1024 / 1024, Profiler.GetTotalReservedMemory() / 1024 / 1024);
    }
}
