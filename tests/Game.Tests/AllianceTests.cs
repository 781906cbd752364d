/*
 * Tests the alliance feature against a StandInServer, with a new server for each test. GamePlayer
 * logs in a player through UserService and the MMRequestManager, then makes blocking POST calls:
 * each call is polled until complete and fails the test after 10 seconds. AllianceTests calls
 * /mm/alliance paths directly with several GamePlayers. AllianceGameTests boots the game through
 * TestGame and builds screen objects with reflection (Screen, Dress, Join, MonsterSelect,
 * TextEntry). It then wires a FlowMachine with triggers between the listed states, presses the
 * screens' handlers and waits on client, server and flow state. AllianceMemberRuleTests checks
 * member sorting and permission rules on AllianceMember values built from data trees, with no
 * server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MM.Online;
using MM.Online.Models;
using StandIn.Server;
using UnityEngine;
using Request = MM.Online.Request;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A player of the stand-in server, logged in to the backend and the game server, calling /mm paths through
	/// the game's request manager.
	/// </summary>
	public class GamePlayer
	{
		/// <summary>
		/// The game-server request manager, built in the constructor only after the backend login;
		/// every Call posts through it.
		/// </summary>
		private readonly MMRequestManager m_requests;
		/// <summary>
		/// Holds the logged-in user: CurrentUser supplies both Id and the user attached to every
		/// Request that Call builds.
		/// </summary>
		public readonly UserService Users = new UserService();

		/// <summary>
		/// The backend login must finish first, because the game-server login at the end goes
		/// through Call, which reads Users.CurrentUser. A failed game-server login fails the test
		/// inside the constructor.
		/// </summary>
		public GamePlayer(StandInServer server)
		{
			RequestManager backend = new RequestManager(server.Url, null);
			Users.Start(backend, null);
			var login = Users.Login(null, AuthType.Guid, null);
			// The login advances only as backend.UpdateRequests is pumped inside Wait's loop.
			Wait(() => login.IsComplete, backend.UpdateRequests);

			// The config points at the same server URL as the backend, so one StandInServer
			// answers both logins.
			MMConnectionConfig config = UnityEngine.ScriptableObject.CreateInstance<MMConnectionConfig>();
			config.ServerURL = server.Url;
			m_requests = new MMRequestManager(config, new HMACSHA1(new byte[] { 1 }), new HMACSHA1(new byte[] { 2 }), null);
			// The first /mm call; it must succeed before the player can be used.
			Assert.True(Call("/mm/user/login").IsSuccessful);
		}

		/// <summary>
		/// The FenbeLioID that tests pass as user_id and use to look the player up on the server.
		/// </summary>
		public long Id { get { return Users.CurrentUser.FenbeLioID; } }

		public MMRequestManager Requests { get { return m_requests; } }

		/// <summary>
		/// args are name/value pairs: even indexes are cast to string names, odd indexes are the
		/// values. For example, Call("/mm/alliance/user/kick", "user_id", 7) sets one argument,
		/// user_id = 7. An odd count throws IndexOutOfRangeException at args[i + 1]. The request is
		/// returned even when it fails, so callers can read Status.MMServerError.
		/// </summary>
		public Request Call(string path, params object[] args)
		{
			Request request = new Request(path, Users.CurrentUser, Request.Type.POST);
			for (int i = 0; i < args.Length; i += 2)
			{
				request.SetArgument((string)args[i], args[i + 1]);
			}
			m_requests.Post(request);
			// Blocks until the reply is in, pumping this player's own manager.
			Wait(() => request.IsComplete, m_requests.UpdateRequests);
			return request;
		}

		/// <summary>
		/// Checks done before each round and calls update only while it is false, so a done
		/// condition that is already true returns at once without an update. Each round checks that
		/// less than 10 seconds have passed, then updates and sleeps 5 ms.
		/// </summary>
		public static void Wait(Func<bool> done, Action update)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed.TotalSeconds < 10, "no reply from the stand-in server");
				update();
				System.Threading.Thread.Sleep(5);
			}
		}
	}

	/// <summary>
	/// Sharing the "Engine" collection with AllianceGameTests makes xUnit run these classes one
	/// after the other, not in parallel.
	/// </summary>
	[Collection("Engine")]
	public class AllianceTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own server: started
		/// here, stopped in Dispose.
		/// </summary>
		private readonly StandInServer m_server = new StandInServer();

		public AllianceTests()
		{
			m_server.Start(0);
		}

		public void Dispose()
		{
			m_server.Stop();
		}

		/// <summary>
		/// Asserts success first, giving the status description as the failure message (null when
		/// there is no Status), then casts the value under key to a dictionary.
		/// </summary>
		private static IDictionary<string, object> Tree(Request request, string key)
		{
			Assert.True(request.IsSuccessful, request.Status != null ? request.Status.Description : null);
			return (IDictionary<string, object>)request.ResponseData[key];
		}

		/// <summary>
		/// The member list sits under alliance_members → list; each entry is cast to a dictionary
		/// with user_id and name (the role name) among its keys.
		/// </summary>
		private static List<IDictionary<string, object>> Members(Request request)
		{
			return ((List<object>)Tree(request, "alliance_members")["list"]).ConvertAll(m => (IDictionary<string, object>)m);
		}

		/// <summary>
		/// Creates an alliance with faction 1, description "hi", and invite and free both true, so
		/// players can then join it at random.
		/// </summary>
		private GamePlayer Leader(string name = "Wolves")
		{
			GamePlayer leader = new GamePlayer(m_server);
			Assert.True(leader.Call("/mm/alliance", "name", name, "ft", 1, "description", "hi", "invite", true, "free", true).IsSuccessful);
			return leader;
		}

		/// <summary>
		/// With no alliance on the server, a random join is answered with AllianceNoneFound.
		/// </summary>
		[Fact]
		public void RandomJoinWithNoAllianceOffersNone()
		{
			Assert.Equal(MM.Online.Error.AllianceNoneFound, new GamePlayer(m_server).Call("/mm/alliance/join/random").Status.MMServerError);
		}

		[Fact]
		public void LeaderPromotesAndKicksButMembersCannot()
		{
			GamePlayer leader = Leader();
			GamePlayer player = new GamePlayer(m_server);
			GamePlayer other = new GamePlayer(m_server);
			// The join results are not checked here; the member count later shows that both
			// joined.
			player.Call("/mm/alliance/join/random");
			other.Call("/mm/alliance/join/random");

			// A plain member lacks the kick permission.
			Assert.Equal(MM.Online.Error.AlliancePermissionFail, player.Call("/mm/alliance/user/kick", "user_id", other.Id).Status.MMServerError);

			// Promoting twice walks player from Member to Officer to SecondInCommand; each promote
			// reply carries the updated member list.
			List<IDictionary<string, object>> members = Members(leader.Call("/mm/alliance/user/promote", "user_id", player.Id));
			Assert.Equal("Officer", members.Find(m => (long)m["user_id"] == player.Id)["name"]);
			Assert.Equal("SecondInCommand", Members(leader.Call("/mm/alliance/user/promote", "user_id", player.Id)).Find(m => (long)m["user_id"] == player.Id)["name"]);

			// Once SecondInCommand, player may kick: the list drops to leader and player, and
			// other's /mm/alliance then reports no alliance.
			Assert.Equal(2, Members(player.Call("/mm/alliance/user/kick", "user_id", other.Id)).Count);
			Assert.Null(other.Call("/mm/alliance").ResponseData["alliance"]);
			// Even SecondInCommand cannot demote the leader.
			Assert.Equal(MM.Online.Error.AlliancePermissionFail, player.Call("/mm/alliance/user/demote", "user_id", leader.Id).Status.MMServerError);
		}
	}

	/// <summary>
	/// The game logged in through the real boot path; the alliance jobs from their screens' handlers, with the scene objects
	/// a scene would hold, a window flow of plain states and the windows that a state shows with its context.
	/// </summary>
	[Collection("Engine")]
	public class AllianceGameTests : IDisposable
	{
		/// <summary>
		/// The 16 states added to the flow; each gets a trigger to every state here, itself
		/// included, plus one to AllianceWeeklyPayoutAnimation. That makes 17 triggers per state.
		/// The names double as trigger asset names in TriggerTo.
		/// </summary>
		private static readonly string[] s_states =
		{
			"AllianceJoin", "AllianceCreate", "AllianceHub", "AllianceRaidDefenceCrews", "AllianceTeamSelect", "AllianceOpponentSelect", "AllianceRaidResults",
			"Apply", "Back", "Collect", "Game", "Map", "Store", "AllianceAttack", "AllianceRaided", "AllianceWeeklyLabPayout",
		};

		private readonly StandInServer m_server;
		/// <summary>
		/// Filled by Window, and by the raid test for "Game", before Flow runs; Flow reads it when
		/// adding states, so registrations after Flow are never attached.
		/// </summary>
		private readonly Dictionary<string, StateBehaviour> m_windows = new Dictionary<string, StateBehaviour>();
		private readonly ErrorPopup m_error;
		/// <summary>
		/// Set by Flow; Entered, Settle and the tests' triggers need Flow to have run first.
		/// </summary>
		private WindowFlow m_flow;

		/// <summary>
		/// Creates the singletons the screens look for, each made active. The error popup's yes and
		/// no buttons get a LocalizeText child. Its root is hidden before the object is activated,
		/// so Answer can treat an active root as the popup showing.
		/// </summary>
		public AllianceGameTests()
		{
			m_server = TestGame.Start();
			TestGame.Make<WindowManager>().gameObject.SetActive(true);
			new GameObject("PopupManager").AddComponent<PopupManager>().LoadingSpinnerTemplate = new GameObject("Spinner");
			TestGame.Make<SwipePagingSingleton>().gameObject.SetActive(true);
			TestGame.Make<ObjectPool>().gameObject.SetActive(true);
			TestGame.Make<CascadedResourceLoader>().gameObject.SetActive(true);
			TestGame.Make<AudioTriggerManager>().gameObject.SetActive(true);
			m_error = Screen<ErrorPopup>();
			foreach (UberButton button in new[] { m_error.m_buttonYes, m_error.m_buttonNo })
			{
				new GameObject("label").AddComponent<LocalizeText>().transform.SetParent(button.transform, false);
			}
			m_error.m_root.SetActive(false);
			m_error.gameObject.SetActive(true);
		}

		/// <summary>
		/// Engine.Reset clears what this test built, so the next test in the collection starts from
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			m_server.Stop();
			Engine.Reset();
		}

		private static PlayerStateAlliance State
		{
			get { return TestGame.Player.Alliance; }
		}

		/// <summary>
		/// The server's record of the game's logged-in user; tests read and set its Wallet amounts
		/// directly.
		/// </summary>
		private StandInServer.User Me
		{
			get { return TestGame.ServerUser(m_server); }
		}

		/// <summary>
		/// Returns the same request after TestGame.Run, so a call can be checked inline, as in
		/// Run(...).IsSuccessful.
		/// </summary>
		private static T Run<T>(T request) where T : ServiceRequest
		{
			TestGame.Run(request);
			return request;
		}

		/// <summary>
		/// A scene's object (see TestGame.Make), its buttons animated as the scene's are; inactive until the test activates it.
		/// </summary>
		private static T Screen<T>(int depth = 2) where T : Component
		{
			// depth goes to TestGame.Make unchanged; Dress then adds what Make leaves out.
			T screen = TestGame.Make<T>(null, depth);
			Dress(screen.gameObject);
			return screen;
		}

		/// <summary>
		/// What the scene's objects hold beside their references: an animator on each button, the element toggles of each colouring.
		/// </summary>
		private static void Dress(GameObject root)
		{
			// The Animator is added only where none exists, so dressing a tree twice never gives a
			// button two.
			foreach (UberButton button in root.GetComponentsInChildren<UberButton>(true))
			{
				if (button.GetComponent<Animator>() == null)
				{
					button.gameObject.AddComponent<Animator>();
				}
			}
			foreach (SpriteResourceLoader loader in root.GetComponentsInChildren<SpriteResourceLoader>(true))
			{
				// Points each loader's private m_image at the Image on its own object.
				TestGame.SetField(loader, "m_image", loader.GetComponent<UnityEngine.UI.Image>());
			}
			foreach (ElementalColouring colouring in root.GetComponentsInChildren<ElementalColouring>(true))
			{
				// Empty arrays for all five elements leave the colouring nothing to switch on or
				// off.
				TestGame.SetField(colouring, "m_elementalGameObjects", new ElementalColouring.GameObjectElementToggle
				{
					Red = new GameObject[0], Blue = new GameObject[0], Green = new GameObject[0], Yellow = new GameObject[0], Purple = new GameObject[0]
				});
				TestGame.Fill(colouring, 0);
			}
		}

		private static T Open<T>(T screen) where T : Component
		{
			// Runs one frame after activation and fails the test if the engine recorded any
			// exception in it.
			screen.gameObject.SetActive(true);
			Engine.RunFrames(1);
			Assert.Empty(Engine.Exceptions);
			return screen;
		}

		/// <summary>
		/// The window that the state's behaviour finds in its scene and shows with the state's context.
		/// </summary>
		private Func<T> Window<TBehaviour, T>(string state, Action<T> setUp = null, int depth = 2) where TBehaviour : StateBehaviour where T : Window
		{
			// The behaviour's private scene name and scene are set by reflection to the state's
			// name, and it is registered so Flow attaches it to that state.
			TBehaviour behaviour = ScriptableObject.CreateInstance<TBehaviour>();
			TestGame.SetField(behaviour, "m_sceneName", state);
			TestGame.SetField(behaviour, "m_scene", UnityEngine.SceneManagement.SceneManager.GetSceneByName(state));
			m_windows[state] = behaviour;
			T window = null;
			// Runs when the engine loads the state's scene. setUp runs before activation, so
			// fields it sets are in place when the window starts.
			Engine.SceneContent[state] = scene =>
			{
				window = Screen<T>(depth);
				setUp?.Invoke(window);
				window.gameObject.SetActive(true);
			};
			// A getter is returned because the window exists only once the scene has loaded;
			// calling it earlier gives null.
			return () => window;
		}

		/// <summary>
		/// States whose windows take a context use typed trigger assets, e.g. "Store" gets
		/// TriggerType&lt;StoreScreenContext&gt;; every other name gets a plain Trigger asset.
		/// </summary>
		private static Trigger TriggerTo(string state)
		{
			switch (state)
			{
				case "Store": return TestGame.Asset<TriggerType<StoreScreenContext>>(state);
				case "AllianceAttack": return TestGame.Asset<TriggerType<AllianceAttackData>>(state);
				case "AllianceRaided": return TestGame.Asset<TriggerType<AllianceRaidDefenseReport>>(state);
				case "AllianceWeeklyLabPayout": return TestGame.Asset<TriggerType<AllianceLabWeeklyPayout>>(state);
				default: return TestGame.Asset<Trigger>(state);
			}
		}

		/// <summary>
		/// The game's window flow with a trigger from every state to every other, entered at first.
		/// </summary>
		private void Flow(string first)
		{
			FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
			foreach (string name in s_states)
			{
				// States with no registered window get a null behaviour.
				State state = TestGame.AddState(machine, name, m_windows.TryGetValue(name, out StateBehaviour behaviour) ? behaviour : null);
				foreach (string to in s_states)
				{
					TestGame.AddTrigger(state, TriggerTo(to), to);
				}
				TestGame.AddTrigger(state, TestGame.Asset<Trigger>("AllianceWeeklyPayoutAnimation"), "AllianceWeeklyPayoutAnimation");
			}
			// The animation state is added after the loop as a SubState with no behaviour; the
			// triggers above already lead to it by name.
			TestGame.AddState<SubState>(machine, "AllianceWeeklyPayoutAnimation", null);
			// Entered(first) blocks until the start state is active and no transition is running.
			m_flow = TestGame.StartFlow(machine, first);
			Entered(first);
		}

		private void Entered(string state)
		{
			// Reads the private machine inside the WindowFlow, then its private m_activeStates and
			// m_transitioning. The wait needs both, so a state that is active but still
			// transitioning does not count.
			FlowMachine machine = TestGame.GetField<FlowMachine>(m_flow, "m_flow");
			TestGame.RunUntil(() => TestGame.GetField<List<State>>(machine, "m_activeStates").Exists(s => s.name == state) && !TestGame.GetField<bool>(machine, "m_transitioning"));
		}

		/// <summary>
		/// Waits until no request blocks the screen and the flow is in no transition (the hub's pending popups have been dealt with).
		/// </summary>
		private void Settle()
		{
			FlowMachine machine = TestGame.GetField<FlowMachine>(m_flow, "m_flow");
			// One frame runs before the check, so the wait tests the frame after the caller's
			// step.
			Engine.RunFrames(1);
			TestGame.RunUntil(() => !RequestBlockerScreen.Instance.IsShowing && !TestGame.GetField<bool>(machine, "m_transitioning"));
		}

		/// <summary>
		/// Waits for the error popup and presses one of its buttons.
		/// </summary>
		private void Answer(ErrorContext.Response response)
		{
			// Waits until the popup's root is active. Yes closes with 1, and any other response
			// closes with 0.
			TestGame.RunUntil(() => m_error.m_root.activeSelf);
			m_error.UIOnClose(response == ErrorContext.Response.Yes ? 1 : 0);
		}

		/// <summary>
		/// The scene's text entry popup, its small and big layouts.
		/// </summary>
		private static TextEntryPopup TextEntry()
		{
			// Builds the Small and Big layouts by reflection. The layout type is taken from the
			// generic argument of the popup's private layouts list, and each field is set by name.
			TextEntryPopup popup = Screen<TextEntryPopup>();
			TestGame.SetField(popup, "m_name", "TextEntry");
			System.Collections.IList layouts = TestGame.GetField<System.Collections.IList>(popup, "layouts");
			Type layoutType = layouts.GetType().GetGenericArguments()[0];
			foreach (TextEntryPopup.LayoutType type in new[] { TextEntryPopup.LayoutType.Small, TextEntryPopup.LayoutType.Big })
			{
				// true lets Activator use a non-public parameterless constructor.
				object layout = Activator.CreateInstance(layoutType, true);
				GameObject root = new GameObject(type.ToString());
				root.transform.SetParent(popup.transform, false);
				GameObject ok = new GameObject("OK");
				// The OK object gets its Animator before the UberButton is added to it.
				ok.AddComponent<Animator>();
				ok.transform.SetParent(root.transform, false);
				foreach (var field in new (string, object)[] { ("Type", type), ("Root", root), ("TextInput", Child<UnityEngine.UI.InputField>(root)),
					("TitleText", new GameObject("Title").AddComponent<UnityEngine.UI.Text>()), ("OKButton", ok.AddComponent<UberButton>()), ("CancelButton", new GameObject("Cancel")) })
				{
					// A misspelt field name gives a null FieldInfo and a NullReferenceException
					// here.
					layoutType.GetField(field.Item1).SetValue(layout, field.Item2);
				}
				layouts.Add(layout);
			}
			// Activated only after both layouts are in the list.
			popup.gameObject.SetActive(true);
			return popup;
		}

		private static T Child<T>(GameObject parent) where T : Component
		{
			GameObject child = new GameObject(typeof(T).Name);
			// false keeps the child's local position instead of its world position.
			child.transform.SetParent(parent.transform, false);
			return child.AddComponent<T>();
		}

		/// <summary>
		/// Types the text into the open text entry popup and presses OK.
		/// </summary>
		private static void Type(TextEntryPopup popup, string text)
		{
			TestGame.RunUntil(() => !popup.Closed);
			// Takes the first input field whose layout root is active, i.e. the layout the popup
			// chose to show; First throws if no layout is showing.
			UnityEngine.UI.InputField input = popup.GetComponentsInChildren<UnityEngine.UI.InputField>(true).First(i => i.transform.parent.gameObject.activeSelf);
			input.text = text;
			// OnTextChanged is called before OK, so the popup has read the new text when OK is
			// pressed.
			popup.OnTextChanged();
			popup.OnOKClicked();
			// After the popup closes, one more frame runs so the caller sees what the close
			// started.
			TestGame.RunUntil(() => popup.Closed);
			Engine.RunFrames(1);
		}

		private void Create()
		{
			// Creates "Wolves" (Red, description "hi", with both flags on) through the game's own
			// request.
			Assert.True(Run(MM.Online.Requests.AllianceRequest.CreateNewAlliance("Wolves", FactionType.Red, "hi", true, true)).IsSuccessful);
			// Waits for chat to connect, which the chat, kick and member tests rely on.
			TestGame.RunUntil(() => ChatManager.Instance.ConnectionState == ChatManager.State.Connected);
		}

		[Fact]
		public void CreateScreenCreatesForItsPriceAndRefusesAnEmptyNameAndAShortWallet()
		{
			Flow("AllianceCreate");
			TextEntryPopup entry = TextEntry();
			AllianceCreateScreen screen = Screen<AllianceCreateScreen>();
			// The populator's private price type decides what the create button charges.
			TestGame.SetField(TestGame.GetField<ButtonPricingPopulator>(screen, "m_buttonPricing"), "m_priceType", "alliance_create_obsidian");
			Open(screen).OnBannerSelected((int)FactionType.Blue);

			screen.OnCreateClicked();
			Answer(ErrorContext.Response.Yes);
			Assert.EndsWith(MM.Online.Error.CreateAllianceFailed.ToString(), m_error.m_message.text);
			Assert.Empty(m_server.Alliances);

			screen.OnSetNameClicked();
			Type(entry, "Wolves");
			screen.OnCreateClicked();
			Entered("AllianceHub");
			Assert.Equal("Wolves", State.Alliance.Name);
			Assert.Equal(FactionType.Blue, State.Alliance.FactionType);
			Assert.Equal(0, Me.Wallet["premium"]);
			Assert.Equal(0, TestGame.Player.Wallet.PremiumCurrency);

			// Leaving as the only member leaves the server with no alliances, which the last
			// assertion relies on.
			Assert.True(Run(MM.Online.Requests.AllianceRequest.LeaveAlliance()).IsSuccessful);
			m_flow.Trigger("AllianceCreate");
			Entered("AllianceCreate");
			screen.OnEditNameClicked();
			Type(entry, "Bears");
			screen.OnCreateClicked();
			Entered("Store");
			Assert.Empty(m_server.Alliances);
		}

		private GamePlayer Joined()
		{
			// Each call makes a fresh player that joins the game user's alliance by its id; the
			// result must be successful.
			GamePlayer player = new GamePlayer(m_server);
			Assert.True(player.Call("/mm/alliance/join", "alliance_id", State.Alliance.Id).IsSuccessful);
			return player;
		}

		private static AllianceMemberEntry Entry(AllianceMembersScreen screen, long userId)
		{
			AllianceMember member = State.GetMemberWithID(userId);
			return TestGame.GetField<GameObject>(screen, "m_contentNode").GetComponentsInChildren<AllianceMemberEntry>().Last(e => TestGame.GetField<AllianceMember>(e, "m_member").Equals(member));
		}

		private long Role(long userId)
		{
			return (long)m_server.FindUser(userId).AllianceId == State.Alliance.Id ? (long)State.GetMemberWithID(userId).GetRoleType() : -1;
		}

		[Fact]
		public void MembersScreenPromotesDemotesAndKicks()
		{
			Create();
			GamePlayer player = Joined(), other = Joined();
			AllianceMembersScreen screen = Open(Screen<AllianceMembersScreen>());
			// Three entries: the game user and the two joined players.
			TestGame.RunUntil(() => TestGame.GetField<GameObject>(screen, "m_contentNode").GetComponentsInChildren<AllianceMemberEntry>().Length == 3);

			Entry(screen, player.Id).OnPromotePressed();
			Answer(ErrorContext.Response.Yes);
			TestGame.RunUntil(() => State.GetMemberWithID(player.Id).GetRoleType() == AllianceMember.RoleType.Officer);
			Entry(screen, player.Id).OnDemotePressed();
			TestGame.RunUntil(() => State.GetMemberWithID(player.Id).GetRoleType() == AllianceMember.RoleType.Member);
			Entry(screen, other.Id).OnKickPressed();
			Answer(ErrorContext.Response.Yes);
			TestGame.RunUntil(() => m_server.FindUser(other.Id).AllianceId == 0);
			// The server keeps members in this order: leader first, then player.
			Assert.Equal(new[] { Me.Id, player.Id }, m_server.Alliances[0].Members);
			TestGame.RunUntil(() => TestGame.GetField<GameObject>(screen, "m_contentNode").GetComponentsInChildren<AllianceMemberEntry>().Length == 2);
		}

		[Fact]
		public void SettingsAndLeagueAreShownAndSaved()
		{
			Flow("Map");
			Create();
			TextEntryPopup entry = TextEntry();
			AllianceSettingsScreen settings = Screen<AllianceSettingsScreen>();
			// The window's flow is pointed at the test's machine so that closing the screen can
			// trigger the hub.
			TestGame.GetField<WindowScene>(settings, "m_window").WindowFlow = TestGame.GetField<FlowMachine>(m_flow, "m_flow");
			// "hi" is the description that Create set.
			Assert.Equal("hi", TestGame.GetField<UnityEngine.UI.Text>(Open(settings), "m_announcementText").text);
			settings.OnEditAnnouncementClick();
			Type(entry, "Raid at noon");
			// Two presses take the join level cap from its starting value to 2, as asserted below.
			settings.OnToggleLevelCapUp();
			settings.OnToggleLevelCapUp();
			settings.OnToggleAcceptMembers(false);
			settings.OnCloseScreen();
			Entered("AllianceHub");
			Assert.Equal("Raid at noon", m_server.Alliances[0].Description);
			Assert.Equal(2, State.Alliance.MemberJoinLevelCap);
			Assert.False(State.Alliance.InviteOn);

			// Two XP purchases of 20 premium each come first; the league screen then lists two
			// leagues with the first toggled.
			for (int i = 0; i < 2; i++)
			{
				Assert.True(Run(MM.Online.Requests.AllianceRequest.BuyAllianceXP(Definitions.CurrencyType.Premium, 20)).IsSuccessful);
			}
			AllianceSetLeagueScreen league = Screen<AllianceSetLeagueScreen>(4);
			Transform container = new GameObject("Leagues").transform;
			// The container is handed to the populator so the test can find the league entries it
			// adds.
			TestGame.SetField(TestGame.GetField<AllianceSetLeaguePopulator>(league, "m_populator"), "m_leagueContainer", container);
			Open(league);
			AllianceSetLeagueEntry[] leagues = container.GetComponentsInChildren<AllianceSetLeagueEntry>();
			Assert.Equal(new[] { true, false }, leagues.Select(l => l.ToggleButton.Toggled));
			leagues[1].ToggleButton.Invoke();
			league.BackButtonPressed();
			// The back button leads to Back, and the chosen league 2 is set in both the alliance
			// and the raid event context.
			Entered("Back");
			Assert.Equal(2, State.Alliance.League);
			Assert.Equal(2, State.RaidEventContext.CurrentLeague);
		}

		/// <summary>
		/// The hub scene's root: the screen and its context on one object, sharing the raid containers.
		/// </summary>
		private AllianceHUBScreen Hub()
		{
			// The object stays inactive while components and references are set, so nothing on it
			// runs with references still unset.
			GameObject go = new GameObject("AllianceHub");
			go.SetActive(false);
			AllianceHUBScreen hub = go.AddComponent<AllianceHUBScreen>();
			AllianceHubContext context = go.AddComponent<AllianceHubContext>();
			context.Screen = hub;
			TestGame.Fill(hub, 3);
			// The context gets the hub's own raid containers before Fill, so the two components
			// share them.
			TestGame.SetField(context, "m_attackContainer", TestGame.GetField<RaidContainerAttack>(hub, "m_attackContainer"));
			TestGame.SetField(context, "m_underAttackContainer", TestGame.GetField<RaidContainerBeingAttacked>(hub, "m_underAttackContainer"));
			TestGame.Fill(context, 3);
			// Join swaps the placeholder copies of the context and the hub that Fill made inside
			// the tree for these two components.
			Join(go, context);
			Join(go, hub);
			Dress(go);
			// Only the under-attack container is hidden; the attack container stays as Fill left
			// it.
			TestGame.GetField<RaidContainerBeingAttacked>(hub, "m_underAttackContainer").gameObject.SetActive(false);
			return hub;
		}

		private static string Text(Component screen, string field)
		{
			return TestGame.GetField<UnityEngine.UI.Text>(screen, field).text;
		}

		[Fact]
		public void HubShowsTheAllianceAndOpensTheWeeklyPayout()
		{
			Func<AllianceWeeklyPayoutPopup> payout = Window<AllianceWeeklyPayoutBehaviour, AllianceWeeklyPayoutPopup>("AllianceWeeklyLabPayout");
			Flow("AllianceHub");
			Create();
			m_server.SetPayout(Me.Id, 300);
			long alliance = TestGame.Player.Wallet.AllianceCurrency;

			AllianceHUBScreen hub = Open(Hub());
			Entered("AllianceWeeklyLabPayout");
			Assert.Equal("Wolves", Text(hub, "m_allianceNameText"));
			// One member out of a cap of 30.
			Assert.Equal("1 / 30", Text(hub, "m_membersText"));
			Assert.Equal("1", Text(hub, "m_allianceLevelText"));
			Assert.Contains("300", TestGame.GetField<MelriLor.UI.SmartText>(payout(), "m_userCut").text);
			Assert.Equal(alliance + 300, TestGame.Player.Wallet.AllianceCurrency);
			payout().OnCollectPressed();
			Entered("Collect");
			Assert.False(TestGame.Player.Wallet.BlockVisualCurrencyUpdate);
		}

		[Fact]
		public void ContributionsBuyXPWithEachCurrencyAndShowThePerks()
		{
			Create();
			Me.Wallet["alliance"] = 100;
			AllianceContributionsScreen screen = Screen<AllianceContributionsScreen>(3);
			foreach (string currency in new[] { "credits", "arc", "obsidian" })
			{
				// Field and price names follow one pattern, e.g. "arc" gives field m_arcButton and
				// price type alliance_contribution_arc.
				TestGame.SetField(TestGame.GetField<ButtonPricingPopulator>(screen, "m_" + currency + "Button"), "m_priceType", "alliance_contribution_" + currency);
			}
			// The contributors list is hidden before the screen opens.
			TestGame.GetField<AllianceContributorsPopulator>(screen, "m_contributorsPopulator").gameObject.SetActive(false);
			Open(screen).OnCreditsClicked();
			TestGame.RunUntil(() => State.Alliance.Exp == 100);
			screen.OnArcClicked();
			TestGame.RunUntil(() => State.Alliance.Exp == 250);
			screen.OnObsidianCLicked();
			TestGame.RunUntil(() => State.Alliance.Exp == 750);
			Assert.Equal(new long[] { 0, 0, 30 }, new[] { "soft", "alliance", "premium" }.Select(c => Me.Wallet[c]));
			Assert.Equal("750 / 1,000<size=10>XP</size>", Text(screen, "m_allianceExperience"));

			AlliancePerkPopup perks = TestGame.GetField<AlliancePerkPopup>(screen, "m_perkPopup");
			perks.PopupOpened();
			AlliancePerkUnlockPopulator unlocked = Assert.Single(TestGame.GetField<GameObject>(perks, "m_perkParent").GetComponentsInChildren<AlliancePerkUnlockPopulator>());
			Assert.Equal("Raider", Text(unlocked, "m_nextPerkName"));
			Assert.Equal("10% more raw arc from raids", Text(unlocked, "m_nextPerkDescription"));
			AlliancePerkUnlockPopulator next = TestGame.GetField<AlliancePerkUnlockPopulator>(perks, "m_nextPerk");
			Assert.Equal("Swift", Text(next, "m_nextPerkName"));
			Assert.Equal("2", Text(next, "m_nextPerkLevel"));
		}

		/// <summary>
		/// Creates an alliance for a new player, with an empty description, and sets its defence to
		/// the first monster on that player's server record.
		/// </summary>
		private GamePlayer Rival(string name, FactionType faction)
		{
			GamePlayer rival = new GamePlayer(m_server);
			Assert.True(rival.Call("/mm/alliance", "name", name, "ft", (int)faction, "description", "", "invite", true, "free", true).IsSuccessful);
			Assert.True(rival.Call("/mm/alliance/defense/edit", "monsters", new List<object>() { m_server.FindUser(rival.Id).Monsters[0]["id"] }).IsSuccessful);
			return rival;
		}

		[Fact]
		public void HubOpensTheDefenceReportAndTheShieldIsBoughtForItsPrice()
		{
			Func<AllianceRaidDefenceReportPopup> popup = Window<AllianceDefenceReportBehaviour, AllianceRaidDefenceReportPopup>("AllianceRaided",
				p => TestGame.SetField(p, "m_avatarSlots", new[] { 1, 2, 3 }.Select(i => Child<GameObjectResourceLoader>(p.gameObject)).ToArray()));
			Flow("AllianceHub");
			Create();
			// The game user's defence is the first monster, so the report counts one defender.
			Assert.True(Run(MM.Online.Requests.AllianceRequest.ConfirmDefenseSelection(TestGame.Player.Monsters.GetRange(0, 1))).IsSuccessful);
			GamePlayer bear = Rival("Bears", FactionType.Blue);
			Assert.True(bear.Call("/mm/battle/raid/find", "ft", (int)FactionType.Red).IsSuccessful);
			Assert.True(bear.Call("/mm/battle/raid/start", "opponent_id", State.Alliance.Id).IsSuccessful);
			// The results of team_select, with an empty team, and of opponent_select are not
			// checked.
			bear.Call("/mm/battle/raid/team_select", "team", new List<object>());
			bear.Call("/mm/battle/raid/opponent_select", "opponent_id", Me.Id);
			object monster = m_server.FindUser(bear.Id).Monsters[0]["id"];
			// The rival's monster is sent with h 50, and the defender's monster id 1 with h 0.
			Assert.True(bear.Call("/mm/battle/raid/submit", "player_monsters", new List<object>() { new Dictionary<string, object>() { { "id", monster }, { "h", 50 } } },
				"opponent_monsters", new List<object>() { new Dictionary<string, object>() { { "id", 1 }, { "h", 0 } } }, "out_of_time", false).IsSuccessful);

			AllianceHUBScreen hub = Open(Hub());
			AllianceHubContext context = hub.GetComponent<AllianceHubContext>();
			// Settle lets the hub's pending work finish before the report is awaited.
			Settle();
			TestGame.RunUntil(() => context.m_defenceReport != null);
			// The report is already present when CheckRaidReports is called, which then leads to
			// AllianceRaided.
			hub.CheckRaidReports();
			Entered("AllianceRaided");
			Assert.Equal("Bears", context.m_defenceReport.EnemyName);
			Assert.Equal("0/1", Text(popup(), "m_survivingMembers"));
			Assert.Equal(m_server.FindUser(bear.Id).Name, Text(popup(), "m_defeatedByName"));

			AllianceShieldConfirmation shield = Screen<AllianceShieldConfirmation>();
			// The placeholder hub made for the confirmation is hidden and replaced by the real
			// hub.
			TestGame.GetField<AllianceHUBScreen>(shield, "m_hubScreen").gameObject.SetActive(false);
			TestGame.SetField(shield, "m_hubScreen", hub);
			TestGame.SetField(TestGame.GetField<ButtonPricingPopulator>(shield, "m_shieldButtonPricing"), "m_priceType", "alliance_shield_purchase");
			Open(shield).OnBuyShieldPressed();
			TestGame.RunUntil(() => State.RaidShield.ShieldActive);
			Assert.Equal(0, Me.Wallet["premium"]);
			// With the shield active, the rival's search for Red alliances finds none.
			Assert.Equal(MM.Online.Error.RaidNoAlliancesFound, bear.Call("/mm/battle/raid/find", "ft", (int)FactionType.Red).Status.MMServerError);
			shield.OnBuyShieldPressed();
			Entered("Store");
		}

		[Fact]
		public void StandingsShowTheServersRanks()
		{
			Create();
			GamePlayer rival = Rival("Bears", FactionType.Blue);
			rival.Call("/mm/alliance/buy_xp", "currency", "sf", "expected_cost", 1000);
			AllianceLeaderboardsScreen screen = Screen<AllianceLeaderboardsScreen>();
			Transform entries = new GameObject("Entries").transform;
			TestGame.SetField(screen, "m_leaderboardEntryParent", entries);
			Open(screen).OnFocusGained();
			TestGame.RunUntil(() => entries.GetComponentsInChildren<AllianceLeaderboardEntry>().Length == 2);
			Assert.Equal("#2", Text(screen, "m_rankText"));
			Assert.Equal(new[] { "Bears", "Wolves" }, entries.GetComponentsInChildren<AllianceLeaderboardEntry>().Select(e => Text(e, "m_nameText")));
		}

		/// <summary>
		/// Points every field of the shared component's type under root at it, setting aside the placeholders made for those fields.
		/// </summary>
		private static void Join(GameObject root, Component shared)
		{
			// Every MonoBehaviour under root, inactive ones included, is checked.
			foreach (MonoBehaviour part in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				// Each class from the part's own type up to, but not including, MonoBehaviour is
				// read with DeclaredOnly. This is needed because GetFields on a derived type does
				// not return private fields declared on its base classes.
				for (Type type = part.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
				{
					foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
					{
						Component copy = field.GetValue(part) as Component;
						// Only fields whose type is exactly the shared component's type, holding
						// some other component, are changed; null fields and subclass-typed fields
						// are left alone.
						if (field.FieldType == shared.GetType() && copy != null && copy != shared)
						{
							copy.gameObject.SetActive(false);
							field.SetValue(part, shared);
						}
					}
				}
			}
		}

		/// <summary>
		/// The monster select of a screen as its scene holds it: a portrait prefab, three lineup slots and a page of collection slots.
		/// </summary>
		private static NewMonsterSelectContext MonsterSelect(Component screen, string field)
		{
			// Join first points the context's own children at this context.
			NewMonsterSelectContext select = TestGame.GetField<NewMonsterSelectContext>(screen, field);
			Join(select.gameObject, select);
			MonsterPortrait portrait = Screen<MonsterPortrait>();
			portrait.gameObject.AddComponent<Animator>();
			TestGame.SetField(portrait, "m_teamVaultOverlayPrefab", Screen<MonsterPortraitVaultOverlay>().gameObject);
			// The tier stars have 7 inner and 7 outer images and sit under the portrait prefab.
			UITierStars stars = Screen<UITierStars>();
			stars.transform.SetParent(portrait.transform, false);
			stars.StarContainer = new StarContainer
			{
				InnerStars = Enumerable.Range(0, 7).Select(i => Child<UnityEngine.UI.Image>(stars.gameObject)).ToArray(),
				OuterStars = Enumerable.Range(0, 7).Select(i => Child<UnityEngine.UI.Image>(stars.gameObject)).ToArray(),
			};
			stars.gameObject.SetActive(true);
			// The lineup gets 3 slots in m_portraitSlots and the populator 6 in m_portraitHolders.
			// Both get the same portrait prefab, set through the field spelt
			// m_monsterPortaitPrefab.
			foreach (var part in new (Component, string, int)[] { (TestGame.GetField<NewMonsterSelectLineupPopulator>(select, "m_playerLineup"), "m_portraitSlots", 3),
				(TestGame.GetField<NewMonsterSelectPopulator>(select, "m_populator"), "m_portraitHolders", 6) })
			{
				TestGame.SetField(part.Item1, "m_monsterPortaitPrefab", portrait);
				List<MonsterSelectSlot> slots = Enumerable.Range(0, part.Item3).Select(i => Child<MonsterSelectSlot>(part.Item1.gameObject)).ToList();
				// Each slot holds its portrait on its own object.
				slots.ForEach(slot => slot.PortraitHolder = slot.gameObject);
				TestGame.SetField(part.Item1, part.Item2, slots);
			}
			return select;
		}

		private static void Pick(NewMonsterSelectContext select, Definitions.MonsterDefinition monster)
		{
			// Find returns null when no collection slot shows the monster, and then reading
			// .Portrait throws.
			select.OnPortraitClicked(select.CollectionSlots.Find(slot => slot.Portrait != null && slot.Portrait.Monster == monster).Portrait);
		}

		[Fact]
		public void DefenceCrewIsSavedFromItsScreen()
		{
			Flow("AllianceRaidDefenceCrews");
			Create();
			AllianceDefenseEditScreen screen = Screen<AllianceDefenseEditScreen>(5);
			// The window context is pointed at the test's flow so that confirming can move to
			// Apply.
			TestGame.GetField<WindowScene>(screen, "m_windowContext").WindowFlow = TestGame.GetField<FlowMachine>(m_flow, "m_flow");
			NewMonsterSelectContext select = MonsterSelect(screen, "m_monsterSelectContext");
			Open(screen);
			List<Definitions.MonsterDefinition> crew = TestGame.Player.Monsters.GetRange(0, 2);
			crew.ForEach(monster => Pick(select, monster));
			screen.OnConfirm();
			Answer(ErrorContext.Response.Yes);
			Entered("Apply");
			Assert.Equal(crew.ConvertAll(m => m.ToServerMonster().Id), State.GetMemberWithID(Me.Id).Lineup.Monsters.ConvertAll(m => m.Id));
		}

		[Fact]
		public void RaidRunsFromInitiateAttackThroughTeamAndOpponentSelectToItsSubmit()
		{
			Func<AllianceFindRaidPopup> find = Window<AllianceAttackStateBehaviour, AllianceFindRaidPopup>("AllianceAttack", null, 4);
			// A plain scene behaviour for "Game", registered before Flow so the Game state loads
			// the scene.
			SceneStateBehaviour game = ScriptableObject.CreateInstance<SceneStateBehaviour>();
			TestGame.SetField(game, "m_sceneName", "Game");
			m_windows["Game"] = game;
			Battle battle = null;
			GameObject scene = Resources.Load<GameObject>("Scenes/Game");
			// Loading Game instantiates the Scenes/Game prefab and keeps its Battle, including an
			// inactive one.
			Engine.SceneContent["Game"] = loaded => battle = UnityEngine.Object.Instantiate(scene).GetComponentInChildren<Battle>(true);
			BootLoader boot = SceneSingleton<BootLoader>.Instance;
			// The boot loader's loading screen gets a Canvas, and its spinner gets a LoadingScreen
			// prefab entry, before the Game scene is loaded.
			boot.LoadingScreen.AddComponent<Canvas>();
			boot.GetComponentInChildren<BootSpinner>(true).Prefabs.Add(new PrefabResourceObject { ResourceName = "LoadingScreen" });
			Flow("AllianceHub");
			Create();
			GamePlayer bear = Rival("Bears", FactionType.Blue);
			AllianceHUBScreen hub = Open(Hub());
			Settle();
			// The attack coroutine runs on the hub; it targets Blue, the rival's faction.
			hub.StartCoroutine(hub.GetComponent<AllianceHubContext>().OnInitiateAttackPressed(FactionType.Blue));
			Entered("AllianceAttack");
			TestGame.RunUntil(() => find().CurrentState == AllianceFindRaidPopup.State.OpponentFound);
			Assert.Equal("Bears", find().Opponent.Name);
			find().OnStartRaidPressed();
			Entered("AllianceTeamSelect");

			RaidTeamSelectContext team = Screen<RaidTeamSelectContext>(5);
			NewMonsterSelectContext select = MonsterSelect(team, "m_monsterSelect");
			Open(team);
			List<Definitions.MonsterDefinition> attackers = TestGame.Player.Monsters.GetRange(0, 2);
			attackers.ForEach(monster => Pick(select, monster));
			team.Commit();
			// Committing the team asks for confirmation; afterwards both picks carry
			// IsRaidAttacker.
			Answer(ErrorContext.Response.Yes);
			Entered("AllianceOpponentSelect");
			Assert.All(attackers, m => Assert.True(m.IsRaidAttacker));

			RaidOpponentSelectContext opponents = Screen<RaidOpponentSelectContext>(5);
			Join(opponents.gameObject, opponents);
			LabOpponentPopulator populator = opponents.Screen.OpponentPopulator;
			// Five holders for the opponent entries; the entry template gets one icon node.
			populator.OpponentHolders = new List<GameObject>(Enumerable.Range(0, 5).Select(i => new GameObject("Holder")));
			TestGame.SetField(populator.OpponentEntryTemplate, "m_iconNodes", new List<GameObject>() { new GameObject("Icon") });
			MonsterSelect(opponents.Screen, "m_monsterContext");
			Open(opponents);
			TestGame.RunUntil(() => populator.OpponentHolders[0].GetComponentInChildren<RaidOpponentEntry>() != null);
			RaidOpponentEntry entry = populator.OpponentHolders[0].GetComponentInChildren<RaidOpponentEntry>();
			Assert.Equal(bear.Id, entry.RaidOpponent.Id);
			populator.OnAttackPressed(entry);
			Entered("Game");
			TestGame.RunUntil(() => battle != null && battle.isActiveAndEnabled);

			// Ends the battle as out of time. The server must then have received the submit path,
			// without its leading slash, and the result must read OutOfTime.
			battle.StartCoroutine(battle.WaveBattleOver(BattleVictoryType.OutOfTime, null, 0));
			Entered("AllianceRaidResults");
			Assert.Contains("mm/battle/raid/submit", m_server.Calls);
			Assert.Equal(ServerRaidBattleResult.WinState.OutOfTime, BattleResults.Instance.RaidResult.WinResult);
		}

		[Fact]
		public void ChatMessageReachesTheOtherMember()
		{
			Create();
			GamePlayer other = new GamePlayer(m_server);
			Assert.True(other.Call("/mm/alliance/join", "alliance_id", State.Alliance.Id).IsSuccessful);
			ChatManager chat = ChatManager.Instance;
			TestGame.RunUntil(() => chat.ConnectionState == ChatManager.State.Connected);

			ChatListener listener = new ChatListener();
			ExitGames.Client.Photon.Chat.ChatClient client = new ExitGames.Client.Photon.Chat.ChatClient(listener);
			client.Connect("app", "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(other.Id.ToString()));
			// Each Service call lets the client handle what is queued; one runs after connecting
			// and one after subscribing.
			client.Service();
			client.Subscribe(new[] { State.Alliance.ChannelName }, 0);
			// Adding the game user as a friend is what lets status updates reach listener.Online.
			client.AddFriends(new[] { Me.Id.ToString() });
			client.Service();

			chat.SendTextMessage("hello");
			client.Service();
			Dictionary<string, object> received = Assert.Single(listener.Messages);
			Assert.Equal("hello", received[ChatTextMessage.KeyMessage]);
			Assert.Equal("Leader", received[ChatTextMessage.KeyAllianceRank]);

			// A reply that carries the other member's id, so the game marks it as not mine.
			ChatTextMessage reply = new ChatTextMessage(other.Id, "Other", "Member", TestGame.Player.Inventory.HelperMonster.MonsterIdentifier, 1, "hi back");
			client.PublishMessage(State.Alliance.ChannelName, reply.GetJson());
			TestGame.RunUntil(() => chat.AllMessages.Count == 2);
			ChatTextMessage mine = (ChatTextMessage)chat.AllMessages[0];
			ChatTextMessage theirs = (ChatTextMessage)chat.AllMessages[1];
			Assert.Equal("hello", mine.Message);
			Assert.True(mine.IsMine);
			Assert.Equal("hi back", theirs.Message);
			Assert.False(theirs.IsMine);
			Assert.Contains(Me.Id.ToString(), listener.Online);

			UIChatButton button = Screen<UIChatButton>(3);
			button.ChatView.BoxesContainer = new GameObject("Boxes").transform;
			button.ChatView.gameObject.SetActive(false);
			button.ChatPreview.Items.Add(Screen<UIChatPreviewItem>());
			// With MaxChars 80, the preview's text must still end with "hi back".
			button.ChatPreview.MaxChars = 80;
			Open(button).Expand();
			Open(button.ChatView);
			Assert.Equal(new[] { "hello", "hi back" }, button.ChatView.BoxesContainer.GetComponentsInChildren<UIChatTexBox>().Select(b => b.MessageText.text));
			button.Collapse();
			Open(button.ChatPreview);
			Assert.EndsWith("hi back", button.ChatPreview.Items[0].Text.text);
			client.Disconnect();
		}

		/// <summary>
		/// A kick sent through the chat is obeyed only from a member whose role may kick: a plain member's is ignored, the
		/// leader's takes the player out of the alliance.
		/// </summary>
		[Fact]
		public void AChatKickIsObeyedOnlyFromAMemberWhoMayKick()
		{
			GamePlayer leader = new GamePlayer(m_server);
			Assert.True(leader.Call("/mm/alliance", "name", "Wolves", "ft", 1, "description", "hi", "invite", true, "free", true).IsSuccessful);
			ServerAlliance wolves = Assert.Single(Run(MM.Online.Requests.AllianceRequest.SearchAllianceByKeyword("wol")).Alliances);
			GamePlayer member = new GamePlayer(m_server);
			Assert.True(member.Call("/mm/alliance/join", "alliance_id", wolves.Id).IsSuccessful);
			Assert.True(Run(MM.Online.Requests.AllianceRequest.ApplyToJoin(wolves.Id)).IsSuccessful);
			ChatManager chat = ChatManager.Instance;
			// Both conditions must hold: chat connected, and three members known (leader, member
			// and the game user).
			TestGame.RunUntil(() => chat.ConnectionState == ChatManager.State.Connected && State.AllianceMembers.Count == 3);
			bool kicked = false;
			chat.Kicked += () => kicked = true;

			ChatKick(member);
			// Ten frames pass with no kick from the plain member before the leader's kick is sent.
			Engine.RunFrames(10);
			Assert.False(kicked);
			Assert.NotNull(State.Alliance);
			ChatKick(leader);
			TestGame.RunUntil(() => kicked);
			Assert.Null(State.Alliance);
		}

		private void ChatKick(GamePlayer sender)
		{
			ExitGames.Client.Photon.Chat.ChatClient client = new ExitGames.Client.Photon.Chat.ChatClient(new ChatListener());
			client.Connect("app", "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(sender.Id.ToString()));
			client.Service();
			// A private message to the game user, carrying the sender's id, alias "p" + id and the
			// game user's id as the kick target.
			client.SendPrivateMessage(Me.Id.ToString(), new ChatKickMessage(sender.Id, "p" + sender.Id, TestGame.Player.Inventory.HelperMonster.MonsterIdentifier, 1, Me.Id).GetJson());
			client.Disconnect();
		}

		/// <summary>
		/// The raid's confirm popup is rebuilt while it is open, as its countdown changes; closing it still gives the back
		/// button back.
		/// </summary>
		[Fact]
		public void AConfirmRebuiltWhileOpenGivesTheBackButtonBackOnClose()
		{
			// The action counts its calls and returns true only on the first. The wait needs a
			// second call, so the popup has been shown again while still open.
			ErrorContext context = new ErrorContext("RAID_SHORT_MSG", "CONTINUE", "BACK", ButtonType.CTP, ButtonType.Normal, "ARE_YOU_SURE");
			int ticks = 0;
			m_error.StartCoroutine(m_error.ShowAndWaitWithAction(context, () => ++ticks == 1));
			TestGame.RunUntil(() => ticks > 1);
			// The back button stays locked while the popup is up; UIOnClose(1) releases it at
			// once.
			Assert.True(BackButtonHandler.Instance.ModalLock);
			m_error.UIOnClose(1);
			Assert.False(BackButtonHandler.Instance.ModalLock);
		}

		[Fact]
		public void FindJoinAndLeave()
		{
			GamePlayer leader = new GamePlayer(m_server);
			Assert.True(leader.Call("/mm/alliance", "name", "Wolves", "ft", 1, "description", "hi", "invite", true, "free", true).IsSuccessful);
			ServerAlliance wolves = Assert.Single(Run(MM.Online.Requests.AllianceRequest.SearchAllianceByKeyword("wol")).Alliances);

			Assert.True(Run(MM.Online.Requests.AllianceRequest.ApplyToJoin(wolves.Id)).IsSuccessful);
			Assert.True(State.IsLoggedIn);
			Assert.Equal("Wolves", State.Alliance.Name);
			Assert.Equal(2, State.AllianceMembers.Count);
			Assert.Equal(AllianceMember.RoleType.Member, State.PlayerRole.GetRoleType());

			bool left = false;
			State.AllianceLeave += () => left = true;
			Assert.True(Run(MM.Online.Requests.AllianceRequest.LeaveAlliance()).IsSuccessful);
			Assert.True(left);
			Assert.False(State.IsAlliance);
			Assert.Null(State.Alliance);
			Assert.Single(m_server.Alliances.Find(a => a.Id == wolves.Id).Members);
		}

		/// <summary>
		/// Records messages from subscribed channels, each cast to a dictionary (other payload
		/// types throw), and every user named in a status update. Private messages and other
		/// callbacks are ignored.
		/// </summary>
		private class ChatListener : ExitGames.Client.Photon.Chat.IChatClientListener
		{
			public readonly List<Dictionary<string, object>> Messages = new List<Dictionary<string, object>>();
			public readonly List<string> Online = new List<string>();

			public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
			public void OnDisconnected() { }
			public void OnConnected() { }
			public void OnChatStateChange(ExitGames.Client.Photon.Chat.ChatState state) { }
			public void OnGetMessages(string channelName, string[] senders, object[] messages)
			{
				foreach (object message in messages)
				{
					Messages.Add((Dictionary<string, object>)message);
				}
			}
			public void OnPrivateMessage(string sender, object message, string channelName) { }
			public void OnSubscribed(string[] channels, bool[] results) { }
			public void OnUnsubscribed(string[] channels) { }
			public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
			{
				Online.Add(user);
			}
		}
	}

	public class AllianceMemberRuleTests
	{
		/// <summary>
		/// Builds a member from a data tree: name holds the role name, plus permission_mask,
		/// user_id, alias "p" + id and master_level.
		/// </summary>
		private static AllianceMember Member(long id, string role, long mask, long level)
		{
			return AllianceMember.CreateFromDataTree(new Dictionary<string, object>() { { "name", role }, { "permission_mask", mask }, { "user_id", id }, { "alias", "p" + id }, { "master_level", level } });
		}

		[Fact]
		public void MembersSortByRoleThenLevelThenId()
		{
			// Sorted order is role first, then level descending, then id ascending. The leader (2)
			// comes first, then the officer (3), then the members by level: ids 1 and 4 (both 40)
			// come before 5 (30), with 1 before 4 by id.
			List<AllianceMember> members = new List<AllianceMember>()
			{
				Member(5, "Member", 0, 30), Member(4, "Member", 0, 40), Member(3, "Officer", 2, 10), Member(2, "Leader", 15, 1), Member(1, "Member", 0, 40),
			};
			members.Sort(AllianceMemberSorting.s_SortMembers);
			Assert.Equal(new long[] { 2, 3, 1, 4, 5 }, members.ConvertAll(m => m.UserId));
		}

		[Fact]
		public void PermissionsComeFromTheMaskAndActOnlyDownwards()
		{
			AllianceMember leader = Member(1, "Leader", 15, 1);
			AllianceMember second = Member(2, "SecondInCommand", 15, 1);
			AllianceMember officer = Member(3, "Officer", 2, 1);
			AllianceMember member = Member(4, "Member", 0, 1);

			// Permissions come from the mask: the officer's 2 allows start_raid but not
			// kick_member, and the member's 0 allows nothing checked here.
			Assert.True(officer.MemberRole.HasPermission("start_raid"));
			Assert.False(officer.MemberRole.HasPermission("kick_member"));
			Assert.False(member.MemberRole.HasPermission("edit_alliance"));

			// Promote and demote act only on lower roles: the leader can promote a Member or an
			// Officer but not SecondInCommand. It can demote SecondInCommand but not a plain
			// Member, the lowest role.
			Assert.True(AllianceMemberEntry.CanPromote(leader, member));
			Assert.True(AllianceMemberEntry.CanPromote(leader, officer));
			Assert.False(AllianceMemberEntry.CanPromote(leader, second));
			Assert.True(AllianceMemberEntry.CanDemote(leader, second));
			Assert.False(AllianceMemberEntry.CanDemote(leader, member));
			// SecondInCommand may kick an Officer but not the leader; an Officer may kick no one,
			// and the leader cannot kick itself.
			Assert.True(AllianceMemberEntry.CanKick(second, officer));
			Assert.False(AllianceMemberEntry.CanKick(second, leader));
			Assert.False(AllianceMemberEntry.CanKick(officer, member));
			Assert.False(AllianceMemberEntry.CanKick(leader, leader));
			// An unknown role name falls back to Member.
			Assert.Equal(AllianceMember.RoleType.Member, Member(6, "Stranger", 0, 1).GetRoleType());
		}
	}
}
