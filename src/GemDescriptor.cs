/*
 * Copies a gem's element, block and behaviour types and grid cell so they stay readable after the
 * gem is popped; the caller sets MatchedFromPowerGem.
 */
using System;
using UnityEngine;

public class GemDescriptor
{
	public Element Element;
	public Type BlockType;
	public Type BehaviourType;
	public int Column;
	public int Row;
	public bool MatchedFromPowerGem;
	public GemDescriptor(Gem source)
	{
		this.Element = source.Element;
		this.BlockType = source.Block.GetType();
		this.BehaviourType = source.Block.Behaviour.GetType();
		this.Column = source.Column;
		this.Row = source.Row;
	}
}
