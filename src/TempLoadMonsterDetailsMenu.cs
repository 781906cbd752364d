/*
 * On start, loads the MonsterDetails scene additively if it is not loaded yet, then moves the
 * monster tooltip under this object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class TempLoadMonsterDetailsMenu : MonoBehaviour {

    IEnumerator Start() {

        Scene scene = SceneManager.GetSceneByName("MonsterDetails");

        if (!scene.isLoaded) {
            yield return SceneManager.LoadSceneAsync("MonsterDetails", LoadSceneMode.Additive);
        }

        // Runs only after the load has finished, or at once if the scene was already loaded.
        UIMonsterTooltip.Instance.transform.SetParent(this.transform);
    }

}
