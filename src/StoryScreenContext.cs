/*
 * Carries a story, its start or end type, the map node and the populator to the story screen,
 * which sets StoryEnded when it finishes.
 */
using System;
using UnityEngine;

public class StoryScreenContext
{
	public Definitions.StoryDefinition Definition;
	public StoryType Type;
	public MapNode Node;
	public Boolean FirstBattle;
	public StoryDialoguePopulator Populator;
	public Boolean StoryEnded;

	public StoryScreenContext(AssetBundle assetBundle)
	{
		Populator = new StoryDialoguePopulator(assetBundle);
	}
}
