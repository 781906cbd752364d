using UnityEngine;

public class DefensiveSkillEffect : MonoBehaviour {

    public string SkillName;

    public float DestroyTime = 1f;
    public float EffectTime = 0.75f;

    // Use this for initialization
    private void Start() {

        // Schedules this object's removal DestroyTime seconds after Start, one second by default.
        Destroy(this.gameObject, DestroyTime);
    }

}
