/*
 * Serializable board layout: columns of gem entries, defaulting to seven by seven, each giving an
 * identifier, element, popper and block behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public class BoardGem
{
	public string Identifier;
	public Element.Type ElementType;
	public string Popper;
	public Blocks.BlockBehaviour BlockBehaviour;
}
[Serializable]
public class BoardColumn
{
	public BoardGem[] rows = new BoardGem[7];
}
public class BoardLayout : ScriptableObject
{
	public BoardColumn[] columns2 = new BoardColumn[7];
}
