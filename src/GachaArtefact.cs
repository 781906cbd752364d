/*
 * Pairs an artefact definition with a count of that artefact.
 */
using Definitions;

public class GachaArtefact
{
	public ArtefactDefinition Artefact;
	public long Count;
}
