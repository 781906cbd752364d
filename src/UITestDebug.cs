/*
 * Builds a debug panel of A/B tests: for each distinct Affects value in the TestDirector's
 * definitions, it instantiates one setup block under DebugPanelOptions that shows that value and
 * its group name.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using System;
using Definitions;

public class UITestDebug : MonoBehaviour
{
    public GameObject TestGroupSetupBlock;
    public Transform DebugPanelOptions;

    void Start()
    {
        List<string> affectedSystems = new List<string>();
        GameObject affectsBlock = null;

        foreach (ABTestDefinition abTest in SceneSingleton<TestDirector>.Instance.MonstersDatabase.ABTestDefinitions)
        {
            if (!affectedSystems.Contains(abTest.Affects))
            {
                affectedSystems.Add(abTest.Affects);

                affectsBlock = (GameObject)Instantiate(TestGroupSetupBlock);
                affectsBlock.GetComponent<UITestGroupSetupBlock>().AffectsText.text = abTest.Affects;
                affectsBlock.GetComponent<UITestGroupSetupBlock>().TestGroupInputText.text = abTest.Group;
                affectsBlock.transform.SetParent(DebugPanelOptions, false);
            }
            else
            {
                // A repeated Affects value adds its group, comma-separated, to the block created
                // most recently. For example, groups A then B under the same value display as "A,
                // B".
                if (affectsBlock != null)
                {
                    Text tempText = affectsBlock.GetComponent<UITestGroupSetupBlock>().TestGroupInputText;
                    tempText.text += ", " + abTest.Group;
                }
            }
        }
    }
}
