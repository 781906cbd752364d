/*
 * Window state asset that shows its window with an Artefact context.
 */
using UnityEngine;
using MM.Online;

[CreateAssetMenu(menuName = "States/Artefact")]
public class ArtefactStateBehaviour : ContextualWindowStateBehaviour<Artefact> {}
