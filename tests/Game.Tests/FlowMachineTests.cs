/*
 * These tests drive the flow machine. Each one resets the engine and clears the shared step log,
 * builds states from test assets, and starts a flow at a named state. It then advances the engine
 * with Engine.RunUntil and checks which states are active and in what order behaviours logged
 * their enter and exit steps. The Engine collection keeps these tests from running in parallel
 * with other tests that share that engine and log.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Tests;
using Xunit;

[Collection("Engine")]
public class FlowMachineTests
{
	/// <summary>
	/// Logs "enter " or "exit " plus the object's name into one list, so each test can compare the
	/// order of transitions against an expected sequence.
	/// </summary>
	public class RecordingBehaviour : StateBehaviour, IEnterable
	{
		/// <summary>
		/// The list is static, so every instance in every state appends to it, across tests as
		/// well; each test clears it before building its states.
		/// </summary>
		public static readonly List<string> Steps = new List<string>();

		public IEnumerator Enter()
		{
			Steps.Add("enter " + name);
			// Yields once after logging, so the enter step is recorded on the first advance but
			// the coroutine needs one more advance to finish.
			yield return null;
		}

		public override IEnumerator Exit()
		{
			Steps.Add("exit " + name);
			// Logs and finishes on the first advance, without yielding.
			yield break;
		}
	}

	/// <summary>
	/// Picks up the int passed with a typed trigger through IEnterable&lt;int&gt;.
	/// </summary>
	public class ContextBehaviour : StateBehaviour, IEnterable<int>
	{
		public int Received;

		public IEnumerator Enter(int context)
		{
			// Kept so the test can check that the 42 given to flow.Trigger reached the entered
			// state.
			Received = context;
			yield break;
		}
	}

	[Fact]
	public void EntersTheDefaultStateThenLeavesItOnATrigger()
	{
		Engine.Reset();
		RecordingBehaviour.Steps.Clear();
		FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
		// Both behaviours run in one Boot state; the expected log shows they enter in the order
		// given to Construct and exit in reverse.
		ParallelStateBehaviour boot = TestGame.Asset<ParallelStateBehaviour>("Boot").Construct(TestGame.Asset<RecordingBehaviour>("BootScene"), TestGame.Asset<RecordingBehaviour>("BootDecision"));
		State bootState = TestGame.AddState(machine, "Boot", boot);
		State mapState = TestGame.AddState(machine, "Map", TestGame.Asset<RecordingBehaviour>("MapScreen"));
		TestGame.AddTrigger(bootState, TestGame.Asset<Trigger>("Map"), "Map");

		WindowFlow flow = TestGame.StartFlow(machine, "Boot");
		// RunUntil gives up after 100 and returns false, so Assert.True fails when both enters
		// aren't logged by then.
		Assert.True(Engine.RunUntil(() => RecordingBehaviour.Steps.Count == 2, 100));
		Assert.Same(bootState, flow.ActiveState);
		Assert.Equal(new[] { "enter BootScene", "enter BootDecision" }, RecordingBehaviour.Steps);

		// Trigger returns the target state at once, but the switch needs more engine steps, hence
		// the RunUntil that follows.
		Assert.Same(mapState, flow.Trigger("Map"));
		Assert.True(Engine.RunUntil(() => flow.ActiveState == mapState, 100));
		Assert.True(bootState.StateHasExited);
		Assert.False(mapState.StateHasExited);
		// BootDecision exits before BootScene, and MapScreen enters only after both exits.
		Assert.Equal(new[] { "enter BootScene", "enter BootDecision", "exit BootDecision", "exit BootScene", "enter MapScreen" }, RecordingBehaviour.Steps);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ASubStateTakesTheTriggersContextOverTheStateBelow()
	{
		Engine.Reset();
		RecordingBehaviour.Steps.Clear();
		FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
		State mapState = TestGame.AddState(machine, "Map", TestGame.Asset<RecordingBehaviour>("MapScreen"));
		ContextBehaviour details = TestGame.Asset<ContextBehaviour>("Details");
		// MonsterDetails is added as a SubState, so entering it leaves Map active underneath.
		SubState detailsState = TestGame.AddState<SubState>(machine, "MonsterDetails", details);
		TestGame.AddTrigger(mapState, TestGame.Asset<TriggerType<int>>("MonsterDetails"), "MonsterDetails");

		WindowFlow flow = TestGame.StartFlow(machine, "Map");
		Assert.True(Engine.RunUntil(() => flow.ActiveState == mapState, 100));

		Assert.Same(detailsState, flow.Trigger("MonsterDetails", 42));
		Assert.True(Engine.RunUntil(() => flow.ActiveState == detailsState, 100));
		Assert.Equal(42, details.Received);
		Assert.False(mapState.StateHasExited);
		// No "exit MapScreen" is logged: Map stays entered while the sub-state is active.
		Assert.Equal(new[] { "enter MapScreen" }, RecordingBehaviour.Steps);
	}

	[Fact]
	public void EnteringAChildEntersItsParentFirstAndExitingAllLeavesNothingActive()
	{
		Engine.Reset();
		RecordingBehaviour.Steps.Clear();
		FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
		State mapState = TestGame.AddState(machine, "Map", TestGame.Asset<RecordingBehaviour>("MapScreen"));
		State hubState = TestGame.AddState(machine, "AllianceHub", TestGame.Asset<RecordingBehaviour>("Hub"));
		State membersState = TestGame.AddState(machine, "AllianceMembers", TestGame.Asset<RecordingBehaviour>("Members"));
		// Makes Hub the parent of Members through the m_parent field, so entering Members also
		// brings in Hub.
		TestGame.SetField(membersState, "m_parent", hubState);
		TestGame.AddTrigger(mapState, TestGame.Asset<Trigger>("AllianceMembers"), "AllianceMembers");

		WindowFlow flow = TestGame.StartFlow(machine, "Map");
		Assert.True(Engine.RunUntil(() => flow.ActiveState == mapState, 100));
		flow.Trigger("AllianceMembers");
		Assert.True(Engine.RunUntil(() => flow.ActiveState == membersState, 100));
		Assert.Same(machine, membersState.Machine);
		// From Map, the log shows Map exits first, then the parent Hub enters before the child
		// Members.
		Assert.Equal(new[] { "enter MapScreen", "exit MapScreen", "enter Hub", "enter Members" }, RecordingBehaviour.Steps);

		bool done = false;
		// Runs on the flow so the engine advances it; the callback flips done once ExitAllStates
		// has finished.
		flow.StartCoroutine(ExitAll(machine, () => done = true));
		Assert.True(Engine.RunUntil(() => done, 100));
		Assert.Null(flow.ActiveState);
		Assert.True(hubState.StateHasExited && membersState.StateHasExited);
		// Skips the four steps logged earlier and takes the next two: the child exits before its
		// parent.
		Assert.Equal(new[] { "exit Members", "exit Hub" }, RecordingBehaviour.Steps.GetRange(4, 2));
	}

	/// <summary>
	/// Yields the enumerator from ExitAllStates so it runs to its end before done is called.
	/// </summary>
	static IEnumerator ExitAll(FlowMachine machine, System.Action done)
	{
		yield return machine.ExitAllStates();
		done();
	}
}
