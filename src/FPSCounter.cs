/*
 * Shows frames per second on a sibling Text, averaged over windows of frequency seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    Text textMesh;
    public float frequency;

    float timer;
    int frameCount;

    void Awake() {
        textMesh = GetComponent<Text>();
    }

    void Update() {
        timer += Time.deltaTime;
        frameCount++;
        if (timer >= frequency) {
            timer = 0;
            // Frames divided by the window length: 45 frames with frequency 0.5 shows 90.
            textMesh.text = Mathf.RoundToInt((float)frameCount/ frequency) + string.Empty;
            frameCount = 0;
        }
    }
}
