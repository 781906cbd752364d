/*
 * Shows boot progress: download progress drives the slider, and each load step name or error
 * replaces the step text. An error also reveals the retry button, which hides itself when pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using Fabric;

public class BootScreen : MonoBehaviour
{
    [SerializeField] private Slider m_progressSlider;
    [SerializeField] private Text m_stepText;
    [SerializeField] private Button m_retry;

    private void Awake()
    {
    }

    private void OnDownloadProgress(float progress)
    {
        m_progressSlider.value = progress;
    }

    private void OnLoadStep(string loadStep)
    {
        m_stepText.text = loadStep;
    }

    private void OnLoadError(string error)
    {
        m_stepText.text = error;
        m_retry.gameObject.SetActive(true);
    }

    public void OnRetryClicked()
    {
        m_retry.gameObject.SetActive(false);
    }
}
