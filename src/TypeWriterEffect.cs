/*
 * Reveals a Text component's starting string one character at a time: Awake clears it, then a
 * coroutine appends one character every waitTime seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TypeWriterEffect : MonoBehaviour
{
    Text txt;
    string story;

    public float waitTime;

    private void Awake()
    {
        txt = GetComponent<Text>();
        story = txt.text;
        txt.text = string.Empty;
        StartCoroutine("PlayText");
    }
    IEnumerator PlayText()
    {
        foreach (char c in story)
        {
            txt.text += c;
            yield return new WaitForSeconds(waitTime);
        }
    }
}
