using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class BattleTests
{
	static Element MakeElement(Element.Type type, Element.Type beats)
	{
		return new Element
		{
			Identifier = type,
			ElementMultipliers = new List<Element.ElementMultiplier>
			{
				new Element.ElementMultiplier { Type = beats, Multiplier = 1.5f },
			},
		};
	}

	[Fact]
	public void HealthClampsChangesAndAsksBeforeDying()
	{
		Engine.Reset();
		Health health = new GameObject("monster").AddComponent<Health>();
		health.Construct(30, 100);
		int died = 0;
		health.Died += h => died++;

		health.Heal(90.9f);
		Assert.Equal(100, health.CurrentHealth);

		health.AboutToDie = (h, damage) => false;
		health.Damage(250f);
		Assert.Equal(100, health.CurrentHealth);
		Assert.Equal(0, died);

		health.AboutToDie = (h, damage) => true;
		health.Damage(9.9f);
		Assert.Equal(91, health.CurrentHealth);
		health.Damage(500f);
		Assert.True(health.Dead);
		Assert.Equal(1, died);
	}

	[Fact]
	public void ElementMultiplierIsListedOrNeutral()
	{
		Element fire = MakeElement(Element.Type.Fire, Element.Type.Earth);
		Element earth = MakeElement(Element.Type.Earth, Element.Type.Water);

		Assert.Equal(1.5f, fire.Multiplier(earth));
		Assert.True(fire.Beats(earth));
		Assert.Equal(1.0f, earth.Multiplier(fire));
		Assert.False(earth.Beats(fire));
	}

	[Fact]
	public void SpeedUpGuardSpeedsUpOnTapAndPutsTheTimeScaleBack()
	{
		Engine.Reset();
		Time.timeScale = 1f;
		Button hitArea = new GameObject("skip").AddComponent<Button>();
		hitArea.gameObject.SetActive(false);

		using (SpeedUpSkipGuard guard = new SpeedUpSkipGuard(hitArea, 2f))
		{
			Assert.True(hitArea.gameObject.activeSelf);
			hitArea.onClick.Invoke();
			Assert.Equal(2f, Time.timeScale);
		}

		Assert.Equal(1f, Time.timeScale);
		Assert.False(hitArea.gameObject.activeSelf);
		Assert.Null(SpeedUpSkipGuard.Create(null));
	}

	[Fact]
	public void RumbleShakesTheMonsterAndReturnsItToRest()
	{
		Engine.Reset();
		MonsterRumbler rumbler = new GameObject("monster").AddComponent<MonsterRumbler>();
		rumbler.transform.localPosition = new Vector3(1, 2, 0);

		rumbler.DoStrongRumble(0.1f);
		Engine.RunFrames(2);
		Assert.NotEqual(new Vector3(1, 2, 0), rumbler.transform.localPosition);

		Engine.RunFrames(30);
		Assert.Equal(new Vector3(1, 2, 0), rumbler.transform.localPosition);
	}

	[Fact]
	public void GameObjectEffectRemovesItselfOnStop()
	{
		Engine.Reset();
		GameObjectEffect effect = new GameObject("effect").AddComponent<GameObjectEffect>();
		Effect asEffect = effect;

		asEffect.Start();
		Assert.True(effect != null);
		asEffect.Stop();
		Engine.RunFrames(1);
		Assert.True(effect == null);
	}
}
