using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class FlowMachineTests
{
	public class RecordingBehaviour : StateBehaviour, IEnterable
	{
		public static readonly List<string> Steps = new List<string>();

		public IEnumerator Enter()
		{
			Steps.Add("enter " + name);
			yield return null;
		}

		public override IEnumerator Exit()
		{
			Steps.Add("exit " + name);
			yield break;
		}
	}

	public class ContextBehaviour : StateBehaviour, IEnterable<int>
	{
		public int Received;

		public IEnumerator Enter(int context)
		{
			Received = context;
			yield break;
		}
	}

	static T Make<T>(string name) where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		return asset;
	}

	static void Set(object target, string field, object value)
	{
		for (System.Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (f != null)
			{
				f.SetValue(target, value);
				return;
			}
		}
		throw new System.MissingFieldException(field);
	}

	static T AddState<T>(FlowMachine machine, string name, StateBehaviour behaviour, State parent = null) where T : State
	{
		T state = Make<T>(name);
		Set(state, "m_parent", parent ?? machine);
		Set(state, "m_behaviour", behaviour);
		machine.AddState(state);
		return state;
	}

	static void AddTrigger(State from, Trigger trigger, string destination)
	{
		trigger.Construct(from, destination);
		((List<Trigger>)typeof(State).GetField("m_triggers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(from)).Add(trigger);
	}

	static WindowFlow StartFlow(FlowMachine machine, string defaultState)
	{
		var go = new GameObject("WindowFlow");
		go.SetActive(false);
		WindowFlow flow = go.AddComponent<WindowFlow>();
		Set(flow, "m_flowAsset", machine);
		Set(flow, "m_defaultState", defaultState);
		go.SetActive(true);
		return flow;
	}

	[Fact]
	public void EntersTheDefaultStateThenLeavesItOnATrigger()
	{
		Engine.Reset();
		RecordingBehaviour.Steps.Clear();
		FlowMachine machine = Make<FlowMachine>("Flow");
		ParallelStateBehaviour boot = Make<ParallelStateBehaviour>("Boot").Construct(Make<RecordingBehaviour>("BootScene"), Make<RecordingBehaviour>("BootDecision"));
		State bootState = AddState<State>(machine, "Boot", boot);
		State mapState = AddState<State>(machine, "Map", Make<RecordingBehaviour>("MapScreen"));
		AddTrigger(bootState, Make<Trigger>("Map"), "Map");

		WindowFlow flow = StartFlow(machine, "Boot");
		Assert.True(Engine.RunUntil(() => RecordingBehaviour.Steps.Count == 2, 100));
		Assert.Same(bootState, flow.ActiveState);
		Assert.Equal(new[] { "enter BootScene", "enter BootDecision" }, RecordingBehaviour.Steps);

		Assert.Same(mapState, flow.Trigger("Map"));
		Assert.True(Engine.RunUntil(() => flow.ActiveState == mapState, 100));
		Assert.True(bootState.StateHasExited);
		Assert.False(mapState.StateHasExited);
		Assert.Equal(new[] { "enter BootScene", "enter BootDecision", "exit BootDecision", "exit BootScene", "enter MapScreen" }, RecordingBehaviour.Steps);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ASubStateTakesTheTriggersContextOverTheStateBelow()
	{
		Engine.Reset();
		RecordingBehaviour.Steps.Clear();
		FlowMachine machine = Make<FlowMachine>("Flow");
		State mapState = AddState<State>(machine, "Map", Make<RecordingBehaviour>("MapScreen"));
		ContextBehaviour details = Make<ContextBehaviour>("Details");
		SubState detailsState = AddState<SubState>(machine, "MonsterDetails", details);
		AddTrigger(mapState, Make<TriggerType<int>>("MonsterDetails"), "MonsterDetails");

		WindowFlow flow = StartFlow(machine, "Map");
		Assert.True(Engine.RunUntil(() => flow.ActiveState == mapState, 100));

		Assert.Same(detailsState, flow.Trigger("MonsterDetails", 42));
		Assert.True(Engine.RunUntil(() => flow.ActiveState == detailsState, 100));
		Assert.Equal(42, details.Received);
		Assert.False(mapState.StateHasExited);
		Assert.Equal(new[] { "enter MapScreen" }, RecordingBehaviour.Steps);
	}

	[Fact]
	public void EnteringAChildEntersItsParentFirstAndExitingAllLeavesNothingActive()
	{
		Engine.Reset();
		RecordingBehaviour.Steps.Clear();
		FlowMachine machine = Make<FlowMachine>("Flow");
		State mapState = AddState<State>(machine, "Map", Make<RecordingBehaviour>("MapScreen"));
		State hubState = AddState<State>(machine, "AllianceHub", Make<RecordingBehaviour>("Hub"));
		State membersState = AddState<State>(machine, "AllianceMembers", Make<RecordingBehaviour>("Members"), hubState);
		AddTrigger(mapState, Make<Trigger>("AllianceMembers"), "AllianceMembers");

		WindowFlow flow = StartFlow(machine, "Map");
		Assert.True(Engine.RunUntil(() => flow.ActiveState == mapState, 100));
		flow.Trigger("AllianceMembers");
		Assert.True(Engine.RunUntil(() => flow.ActiveState == membersState, 100));
		Assert.Same(machine, membersState.Machine);
		Assert.Equal(new[] { "enter MapScreen", "exit MapScreen", "enter Hub", "enter Members" }, RecordingBehaviour.Steps);

		bool done = false;
		flow.StartCoroutine(ExitAll(machine, () => done = true));
		Assert.True(Engine.RunUntil(() => done, 100));
		Assert.Null(flow.ActiveState);
		Assert.True(hubState.StateHasExited && membersState.StateHasExited);
		Assert.Equal(new[] { "exit Members", "exit Hub" }, RecordingBehaviour.Steps.GetRange(4, 2));
	}

	static IEnumerator ExitAll(FlowMachine machine, System.Action done)
	{
		yield return machine.ExitAllStates();
		done();
	}
}
