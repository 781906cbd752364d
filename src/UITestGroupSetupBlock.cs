/*
 * Submits the block's AffectsText and TestGroup texts to TestDirector as a special test state.
 */
using UnityEngine;

using UnityEngine.UI;

public class UITestGroupSetupBlock : MonoBehaviour
{
    public Text AffectsText;
    public Text TestGroupInputText;
    public Text TestGroup;


    public void Submitted()
    {
        SceneSingleton<TestDirector>.Instance.SubmitSpecialTestState(AffectsText.text, TestGroup.text);
    }
}
