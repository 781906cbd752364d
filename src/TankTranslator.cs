/*
 * Each press of A or D shifts the object sideways by TranslateDistance. When
 * TrailTranslationEnabled is set, every child trail is moved by the same offset.
 */
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class TankTranslator : MonoBehaviour 
{
    public float TranslateDistance;
    public bool TrailTranslationEnabled;

    void Update()
    {
        Vector3 translation = Vector3.zero;
        // A is checked first, so if both keys go down in the same frame, the move goes toward
        // transform.right.
        if (Input.GetKeyDown(KeyCode.A))
        {
            translation = transform.right * TranslateDistance;
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            translation = -transform.right * TranslateDistance;
        }

        if (translation != Vector3.zero)
        {
            transform.Translate(translation);

            if (TrailTranslationEnabled)
            {
                // Child trails are looked up on every move, so trails added later are included.
                TrailRenderer_Base[] trails = GetComponentsInChildren<TrailRenderer_Base>();
                for (int i = 0; i < trails.Length; ++i )
                {
                    trails[i].Translate(translation);
                }
            }
        }
    }

}
