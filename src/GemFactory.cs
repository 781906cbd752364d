/*
 * Builds gem objects for the board. It instantiates a graphics prefab from the gem database,
 * parents it under GemPerant, fills in the Gem component's cell, element and prefab, and attaches
 * a constructed Block. Normal gems get a new plain Block. Power gems copy a block blueprint found
 * by identifier, and a match can replace their behaviour according to the player monster's board
 * skills. Awake sorts the database behaviours so priority lookups see the right order, and the
 * behaviour methods at the end pass straight through to the database.
 */
using Blocks;
using Definitions;
using MelriLor.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GemFactory : SceneSingleton<GemFactory>
{
	/// <summary>
	/// Animator parameter hashes computed once from the state or trigger names shown.
	/// </summary>
	public static int GemAnimBattleIntro = Animator.StringToHash("BattleIntro");
	public static int GemAnimTouched = Animator.StringToHash("GemTouched");
	public static int GemAnimPop = Animator.StringToHash("Pop");
	public static int GemAnimPrimed = Animator.StringToHash("Primed");
	public static int GemAnimHint = Animator.StringToHash("GemHint");
	public GameObject DefaultGem;
	public GameObject GemPerant;
	public GemDatabase GemsDatabase;
	public List<Block> Blocks;
	public Board m_board
	{
		get
		{
			return SceneSingleton<Board>.Instance;
		}
	}
	private void Awake()
	{
		if (this.GemsDatabase != null)
		{
			// Sorting once at startup gives the order that InstantiateHighestPriorityBehaviour
			// relies on.
			this.GemsDatabase.SortBehaviours();
		}
	}
	public Block GetBlockBlueprint(string identifier)
	{
		// Returns null when no blueprint has this identifier.
		return this.Blocks.Find((Block block) => block.Identifier == identifier);
	}
	public GameObject Create(Vector3 position, Quaternion rotation, int col, int row, Element element = null)
	{
		if (element == null)
		{
			// With no element given, one is chosen for the cell, and it may copy a neighbour's
			// element.
			element = this.GetNewElement(col, row);
		}
		GemDefinition gemDefinition = this.GemsDatabase.GetGemDefinition(element.Identifier);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(gemDefinition.Graphics);
		// Parenting with worldPositionStays false, then setting the world position and rotation
		// explicitly, means the parent's transform does not offset the final placement.
		gameObject.transform.SetParent(this.GemPerant.transform, false);
		gameObject.transform.position = position;
		gameObject.transform.rotation = rotation;
		// The Gem component may sit on a child of the prefab root; the root GameObject is what
		// gets returned.
		Gem gem = gameObject.GetComponentInChildren<Gem>();
		gem.Column = col;
		gem.Row = row;
		gem.Element = element;
		gem.Prefab = gemDefinition.Graphics;
		// Each plain gem gets its own new Block instance constructed around this gem.
		gem.Block = ScriptableObject.CreateInstance<Block>().Construct(gem);
		return gameObject;
	}
	public GameObject CreatePowerGem(string identifier, Element.Type element, int column, int row)
	{
		Gem gem = null;
		PowerGemDefinition powerGemDefinition = this.GemsDatabase.GetPowerGemDefinition(identifier);
		// Power gems are placed at the board's spawn position for the cell, not at a position the
		// caller chooses.
		Vector3 spawnPosition = SceneSingleton<Board>.Instance.GetSpawnPosition(column, row);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(powerGemDefinition.GetElementPrefab(element));
		gameObject.transform.SetParent(this.GemPerant.transform, false);
		gameObject.transform.position = spawnPosition;
		gem = gameObject.GetComponentInChildren<Gem>();
		gem.Column = column;
		gem.Row = row;
		// The element is rebuilt from the enum's integer value.
		gem.Element = Elements.CreateByIndex((int)element);
		gem.Monster = null;
		gem.Prefab = powerGemDefinition.GetElementPrefab(element);
		Block original = SceneSingleton<GemFactory>.Instance.GetBlockBlueprint(identifier);
		// The blueprint is copied before Construct, so the shared entry in Blocks is never bound
		// to this gem.
		gem.Block = UnityEngine.Object.Instantiate<Block>(original).Construct(gem);
		return gameObject;
	}
	public Gem CreatePowerGemFromMatch(int matchCount, int column, int row, Monster monster)
	{
		// Unity's bool conversion also treats a destroyed monster as missing.
		if (!monster)
		{
			return null;
		}
		// The monster's board skills decide which power gem, if any, a match of this size earns.
		BoardGem powerGem = monster.BoardSkills.GetPowerGem(matchCount);
		if (powerGem != null)
		{
			GameObject gameObject = this.CreatePowerGem(powerGem.Identifier, powerGem.ElementType, column, row);
			Gem gem = gameObject.GetComponentInChildren<Gem>();
			if (powerGem.BlockBehaviour)
			{
				// A fresh copy of the template with the same runtime type replaces the block's
				// behaviour and is constructed around that block.
				gem.Block.Behaviour = this.InstantiateBehaviour(powerGem.BlockBehaviour.GetType()).Construct(gem.Block);
			}
			return gem;
		}
		return null;
	}
	private Element GetNewElement(int column, int row)
	{
		Element element = Elements.CreateRandom();
		bool isEasyMap = false;
		MapNode mapNode = Singleton<BattleContext>.Instance.BattleState as MapNode;
		// Map numbers 1, 11, 21 and so on count as easy maps.
		isEasyMap = (mapNode != null && mapNode.Number % 10 == 1);
		bool isEventMap = false;
		if (mapNode != null)
		{
			isEventMap = mapNode.IsEventMap;
		}
		// Any flag forces the neighbour-copy path; otherwise it is taken with chance
		// 1/(WaveNumber+1), e.g. wave 3 gives Random.Range(0, 4), which hits 0 one time in four,
		// and wave 0 always takes it.
		if (isEventMap || isEasyMap || NUF.EasyModeBoard() || UnityEngine.Random.Range(0, Singleton<BattleContext>.Instance.WaveNumber + 1) == 0)
		{
			List<Gem> adjacent = this.m_board.GetAdjacent(column, row);
			if (adjacent.Count > 0)
			{
				// Copies a random neighbour's element; with no neighbours the random element
				// stays.
				element = adjacent[UnityEngine.Random.Range(0, adjacent.Count)].Element;
			}
		}
		return element;
	}
	public BlockBehaviour InstantiateBehaviour<T>() where T : BlockBehaviour
	{
		// These behaviour methods only delegate to GemsDatabase.
		return this.GemsDatabase.InstantiateBehaviour<T>();
	}
	public BlockBehaviour InstantiateBehaviour(Type behaviourClass)
	{
		return this.GemsDatabase.InstantiateBehaviour(behaviourClass);
	}
	public BlockBehaviour InstantiateHighestPriorityBehaviour(List<Type> behaviours)
	{
		return this.GemsDatabase.InstantiateHighestPriorityBehaviour(behaviours);
	}
	public BlockBehaviour GetBehaviour(string skillType)
	{
		return this.GemsDatabase.GetBehaviour(skillType);
	}
	public BlockBehaviour GetBehaviour<T>() where T : BlockBehaviour
	{
		return this.GemsDatabase.GetBehaviour<T>();
	}
}
