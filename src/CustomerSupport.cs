/*
 * Reads a user id from an input field and, if it is not blank after trimming, stores it in a
 * static field and loads the Boot scene.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CustomerSupport : MonoBehaviour
{
    [SerializeField]
    InputField UserId;

    public static string Id;

    public void OkClicked()
    {
        Id = UserId.text.Trim();
        if (string.IsNullOrEmpty (Id)) {
            return;
        }
        SceneManager.LoadScene("Boot");
    }
}
