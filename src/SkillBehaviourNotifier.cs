/*
 * A scene singleton that relays skill casts: battle code calls an Invoke method with caster and
 * target, and the handlers subscribed to the matching event run. Each event starts with an empty
 * delegate, so an Invoke with no subscribers does nothing and needs no null check.
 */
using System;

/// <summary>
/// Tells the battle which monster cast what on whom, so passive skills can answer the cast.
/// </summary>
public class SkillBehaviourNotifier : SceneSingleton<SkillBehaviourNotifier>
{
	/// <summary>
	/// Handlers take the caster first and the target second.
	/// </summary>
	public event Action<Monster, Monster> CastingHeal = delegate { };
	public event Action<Monster, Monster> CastingDamage = delegate { };
	public event Action<Monster, Monster> CastingShroud = delegate { };
	public event Action<Monster, Monster> CastingSilence = delegate { };
	public event Action<Monster, Monster> CastingTaunt = delegate { };
	public event Action<Monster, Monster> CastingTrap = delegate { };
	public event Action<Monster, Monster> CastingEvade = delegate { };
	public event Action<Monster, Monster> CastingEnrage = delegate { };
	public event Action<Monster, Monster> CastingStealth = delegate { };
	public event Action<Monster, Monster> CastingCleave = delegate { };

	/// <summary>
	/// Each Invoke method raises only its own event; outside code needs these methods because an
	/// event can be raised only by its declaring type.
	/// </summary>
	public void InvokeCastingHeal(Monster from, Monster target) { CastingHeal(from, target); }
	public void InvokeCastingDamage(Monster from, Monster target) { CastingDamage(from, target); }
	public void InvokeCastingShroud(Monster from, Monster target) { CastingShroud(from, target); }
	public void InvokeCastingSilence(Monster from, Monster target) { CastingSilence(from, target); }
	public void InvokeCastingTaunt(Monster from, Monster target) { CastingTaunt(from, target); }
	public void InvokeCastingTrap(Monster from, Monster target) { CastingTrap(from, target); }
	public void InvokeCastingEvade(Monster from, Monster target) { CastingEvade(from, target); }
	public void InvokeCastingEnrage(Monster from, Monster target) { CastingEnrage(from, target); }
	public void InvokeCastingStealth(Monster from, Monster target) { CastingStealth(from, target); }
	public void InvokeCastingCleave(Monster from, Monster target) { CastingCleave(from, target); }
}
