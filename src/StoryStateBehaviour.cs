/*
 * Specialises ContextualWindowStateBehaviour with StoryScreenContext as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/Story")]
public class StoryStateBehaviour : ContextualWindowStateBehaviour<StoryScreenContext> { }
