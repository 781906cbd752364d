/*
 * Sets the orthographic camera's half-height at start so a fixed world width exactly fills the
 * screen width.
 */
using UnityEngine;

public class AdjustCamera : MonoBehaviour {
    [SerializeField]
    private float m_worldWidth = 16.0f;
    
    void Start() {
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        float worldHeight = m_worldWidth / aspectRatio;
        GetComponent<Camera>().orthographicSize = worldHeight / 2.0f;
    }
}
