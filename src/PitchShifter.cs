/*
 * Sets the audio source to a random pitch from pitchRange once, at start.
 */
using UnityEngine;

public class PitchShifter : MonoBehaviour {

    public PigeonCoopToolkit.Utillities.Range pitchRange;
    public AudioSource src;

	// Use this for initialization
	void Start () {
        src.pitch = Random.Range(pitchRange.Min, pitchRange.Max);
	}
}
