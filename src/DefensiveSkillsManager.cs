/*
 * Declares DefensiveSkillsManager as a SceneSingleton component with no members of its own.
 */
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;

public class DefensiveSkillsManager : SceneSingleton<DefensiveSkillsManager>
{ 
}
