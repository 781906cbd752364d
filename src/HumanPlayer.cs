/*
 * Runs the human player's side of a battle as coroutines driven by taps on monster cards and
 * popups. PickPhase chooses the attacker, BoardPhase counts gem matches until the turn allowance
 * is spent and the attack button is pressed, and TargetPhase chooses the defender. Activated
 * skills are queued onto the battle flow, where they gather targets and then cast. Death handlers
 * either queue a lost battle once every monster is dead or offer a single revive. SetupBattle must
 * run before the phases because it subscribes the death handlers that ResetBattle removes, and the
 * shared flags m_canActivateSkills and LockAllActions gate the tap handlers.
 */
using System.Collections;
using System.Collections.Generic;
using AI;
using MelriLor.Core;
using UnityEngine;

/// <summary>
/// Player whose choices come from taps rather than computed decisions. The public delegates let
/// animation and UI code join each step; they start as no-ops, so invoking them never needs a null
/// check.
/// </summary>
public class HumanPlayer : Player
{
    /// <summary>
    /// Raised by the RemainingTurnCount setter, and only when the count actually changes.
    /// </summary>
    public System.Action BoardTurnUsed = () => { };

    public System.Action AttackButtonWillShow = () => { };

    public System.Action SkillActivated = () => { };

    public System.Action SkillCast = () => { };

    public System.Action CancelTargetingAnimation = () => { };

    public System.Action<Monster> MonsterToAttackSelected = (a) => { };

    /// <summary>
    /// The default returns null, which a Unity coroutine treats as a one-frame wait, so BoardPhase
    /// still proceeds when nothing is hooked.
    /// </summary>
    public System.Func<IEnumerator> PlayBoardPhaseEndAnimSeq = () => { return default(IEnumerator); };

    public System.Action PlayAttackPickTargetAnimSeq = () => { };

    public System.Action<List<Monster>> SkillTargettingStarted = (a) => { };

    /// <summary>
    /// Like PlayBoardPhaseEndAnimSeq, the default yields null, so SelectTargetForSkill waits only
    /// one frame here.
    /// </summary>
    public System.Func<List<Monster>, IEnumerator> SkillTargettingFinished = (a) => { return default(IEnumerator); };

    /// <summary>
    /// Matches allowed per board phase, copied into RemainingTurnCount at the end of PickPhase.
    /// </summary>
    public int Turns = 0;

    public int MonsterCount = 4;

    /// <summary>
    /// Tutorial step started by DoImmortalNUF when no tutorial view is already showing.
    /// </summary>
    [SerializeField]
    private TutorialStep m_reviveStep;

    /// <summary>
    /// Backing store for RemainingTurnCount, always read and written through int casts.
    /// </summary>
    private ObfuscatedInt m_remainingTurnCount;

    /// <summary>
    /// Set by OnEndTurnClicked and releases the final wait in BoardPhase.
    /// </summary>
    private bool m_endTurn;
    /// <summary>
    /// True from board setup until the attack button is pressed; ReviveRoutine checks it to decide
    /// whether the populator's revive button is shown.
    /// </summary>
    private bool m_isBoardPhase;
    /// <summary>
    /// Set when the board has no moves, or by OnBoardMatched once the turns reach zero; releases
    /// the first wait in BoardPhase.
    /// </summary>
    private bool m_boardCompleted;

    /// <summary>
    /// Cleared for the whole of a skill cast, so a second skill or a revive cannot start in the
    /// middle of it; restored when the cast finishes or is cancelled.
    /// </summary>
    private bool m_canActivateSkills = true;

    /// <summary>
    /// A counter rather than a bool, so locks stack: setting LockAllActions true twice needs two
    /// false sets before actions are allowed again.
    /// </summary>
    private int m_lockAllActionCount;

    private PlayerAnalytics m_analytics;

    private Skills.SkillBehaviour m_behaviour;

    /// <summary>
    /// First target the player taps during a cast; later selectable behaviours of the same skill
    /// reuse it without prompting again.
    /// </summary>
    private Monster m_cachedSelectableTarget;
    /// <summary>
    /// Checked after each behaviour in CastActivatedSkill to abort the cast.
    /// </summary>
    private bool m_cancelledTargetPopup;

    /// <summary>
    /// Once set, OnMonsterDeath starts no further revive prompts.
    /// </summary>
    private bool m_reviveUsed;

    /// <summary>
    /// Incremented on every death; TargetPhase uses it to decide whether revive prompts must be
    /// hidden.
    /// </summary>
    private int m_monsterDiedCount;

    private System.Predicate<Monster> m_allMonstersCondition = (Monster m) =>
    {
        return true;
    };

    private System.Predicate<Monster> m_deadOrShroudedOrSpellImmuneCondition = (Monster m) =>
    {
        return m.Health.Dead || m.CombatBehaviours.Shrouded || m.CombatBehaviours.SpellImmune;
    };

    public bool LockAllActions
    {
        get { return this.m_lockAllActionCount > 0; }
        set
        {
            if (value) ++this.m_lockAllActionCount;
            else --this.m_lockAllActionCount;
        }
    }

    public int RemainingTurnCount
    {
        get
        {
            return (int)this.m_remainingTurnCount;
        }
        private set
        {
            if ((int)this.m_remainingTurnCount != value)
            {
                this.m_remainingTurnCount = value;
                this.BoardTurnUsed();
            }
        }
    }

    public override Player.Type PlayerType
    {
        get { return Player.Type.Human; }
    }

    /// <summary>
    /// Starts the turn count at zero, adds the context's player monsters to the battle, and hooks
    /// each monster's damage numbers and both death events.
    /// </summary>
    public override void SetupBattle(Battle battle, Combat combat)
    {
        base.SetupBattle(battle, combat);
        this.m_remainingTurnCount = 0;
        m_battle.AddMonsters(Player.Type.Human, BattleContext.Instance.PlayerMonsters);

        for (int i = 0; i < m_battle.PlayerMonsters.Count; i++)
        {
            Monster monster = m_battle.PlayerMonsters[i];
            monster.Populator.SetupDamageNumber();
            monster.Health.Died += OnMonsterDied;
            monster.Death += OnMonsterDeath;
        }
    }

    public override void ResetBattle()
    {
        // Unity object truthiness, so the unsubscribe is skipped when no battle was set up or it
        // has been destroyed.
        if (m_battle)
        {
            for (int i = 0; i < m_battle.PlayerMonsters.Count; ++i)
            {
                Monster monster = m_battle.PlayerMonsters[i];
                monster.Health.Died -= OnMonsterDied;
                monster.Death -= OnMonsterDeath;
            }
        }
        base.ResetBattle();
    }

    private void OnMonsterTappedSelect(MonsterCard card)
    {
        m_selectedMonster = card.Monster;
    }

    /// <summary>
    /// Collects the monsters able to attack, defocuses the rest and blocks skill casting on all of
    /// them while the choice is made.
    /// </summary>
    public override IEnumerator PickPhase()
    {
        m_selectedMonster = null;

        //highlight any monsters that can attack
        List<Monster> options = new List<Monster>(m_battle.PlayerMonsters.Count);
        m_battle.GetAttackingMonsters(Player.Type.Human, options);

        //overlay non-available monsters
        for (int i = 0; i < m_battle.PlayerMonsters.Count; ++i)
        {
            Monster monster = m_battle.PlayerMonsters[i];
            monster.DisableSkillCast(true);
            if (!options.Contains(monster))
            {
                monster.Defocus(true);
            }
        }

        //this is not a choice player needs to make, so don't block
        if (options.Count == 1)
        {
            m_selectedMonster = options[0];
        }
        else
        {
            //add listeners for getting info about which monsters were clicked
            for (int i = 0; i < options.Count; ++i)
            {
                options[i].MonstersCard.CardPressed += OnMonsterTappedSelect;
            }
            //show popup
            Popup popup = WindowManager.Instance.ShowPopup("SelectMonster");

            // Relies on Unity object truthiness of m_selectedMonster, which OnMonsterTappedSelect
            // fills in.
            yield return new WaitUntil(() => m_selectedMonster); //wait for monster to be selected

            //finished, hide popup
            popup.Close();

            //remove listeners
            for (int i = 0; i < options.Count; ++i)
            {
                options[i].MonstersCard.CardPressed -= OnMonsterTappedSelect;
            }
        }

        //end all tweens overlaying monsters
        for (int i = 0; i < m_battle.PlayerMonsters.Count; ++i)
        {
            Monster monster = m_battle.PlayerMonsters[i];
            if (!options.Contains(monster))
            {
                monster.Defocus(false);
            }
            monster.DisableSkillCast(false);
        }

        //set the number of remaining moves
        RemainingTurnCount = Turns;
        //update battle with chosen monster
        m_battle.ActivateMonster(Player.Type.Human, m_selectedMonster);
    }

    /// <summary>
    /// Returns true only when the skill is accepted. It is refused while skills are blocked by
    /// another cast, while actions are locked, when the selected skill is not charged, or when the
    /// monster is silenced. An accepted cast goes to the front of the battle flow queue so it runs
    /// before steps already waiting.
    /// </summary>
    private bool OnMonsterTappedActivatedSkill(MonsterCard card)
    {
        if (m_canActivateSkills == false // can't activate skills for some reason
            || this.LockAllActions)
        {
            return false;
        }
        Skills.ActivatedSkill skill = card.Monster.ActivatedSkills.SelectedSkill;
        if (skill.Charged && !card.Monster.CombatBehaviours.Silenced)
        {
            this.SkillActivated();
            this.ActiveSkillStarted(this);
            m_battleFlow.EnqueueFirst(CastActivatedSkill(skill));
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The opening animation uses the first behaviour to decide whether targeting is shown and
    /// whether it is a nuke. Selectable behaviours prompt once and then reuse the cached target,
    /// for example a two-behaviour skill where one tap serves both. Other behaviours find their
    /// targets from the caster.
    /// </summary>
    private IEnumerator CastActivatedSkill(Skills.ActivatedSkill skill)
    {
        m_cachedSelectableTarget = null;
        m_canActivateSkills = false;
        m_cancelledTargetPopup = false;
        skill.SkillStartActivation(skill);
        Skills.SkillBehaviour mainSkillBehaviour = skill.SkillBehaviours[0];
        yield return this.StartSkillAnimSeq(skill.CastingMonster, mainSkillBehaviour.SelectableTarget, 
            mainSkillBehaviour.Definition.SkillType == SkillType.nuke);
        
        for (int i = 0; i < skill.SkillBehaviours.Count; i++)
        {
            Skills.SkillBehaviour behaviour = skill.SkillBehaviours[i];
            if (behaviour.SelectableTarget)
            {
                if (m_cachedSelectableTarget == null)
                {
                    yield return this.SelectTargetForSkill(behaviour);
                }
                else
                {
                    behaviour.Targetting.AddSelectable(m_cachedSelectableTarget);
                }
            }
            else
            {
                behaviour.Targetting.Find(skill.CastingMonster);
            }
            // A cancelled prompt stops before ActivateSkill, so the end animation, SkillCast and
            // ActiveSkillFinished are not run.
            if (m_cancelledTargetPopup)
            {
                m_canActivateSkills = true;
                yield break;
            }
        } //need all the monsters selected to proceed

        //blocking
        yield return m_activatedSkills.ActivateSkill(skill);

        yield return this.EndSkillAnimSeq(skill.CastingMonster);
        m_canActivateSkills = true;
        this.SkillCast();
        this.ActiveSkillFinished(this);
    }

    /// <summary>
    /// After the board's own phase, resets the turn flags; the board counts as already complete
    /// when no moves exist. It then subscribes the matching events, the attack button and the skill
    /// and revive handlers for the duration of the phase.
    /// </summary>
    public override IEnumerator BoardPhase()
    {
        yield return m_board.BoardPhase();

        m_endTurn = false;
        m_isBoardPhase = true;
        m_boardCompleted = !m_board.MovesAvailable();

        MatchingState matching = m_board.Matching;
        matching.MatchChosen += OnMatchChosen;
        matching.GemsPopped += OnBoardGemsPopped;
        matching.MatchFinished += OnBoardMatched;
        matching.WaitForAttackNumber = false;
        //display tappable buttons
        m_selectedMonster.MonstersCard.AttackPressed = OnEndTurnClicked;
        m_battle.PlayerMonsters.ForEach(m => m.MonstersCard.SkillPressed += OnMonsterTappedActivatedSkill);
        m_battle.PlayerMonsters.ForEach(m => m.MonstersCard.RevivePressed += OnMonsterRevivePressed);
        m_battle.PlayerMonsters.ForEach(m => m.Populator.ToggleReviveButton(true));

        // With no moves, turns are forced to zero and the attacker is charged with 0. The board
        // lock is also left in place, so no gem can be matched.
        if (m_boardCompleted)
        {
            //inform the player they should finish their turn
            this.RemainingTurnCount = 0;
            m_battle.PlayerMonster.Attacker.Charge(0);
        }
        else
        {
            m_board.PopLock();
        }

        //wait for the player to finish
        yield return new WaitUntil(() => m_boardCompleted);
        yield return this.PlayBoardPhaseEndAnimSeq(); //bounce the attack button

        yield return new WaitUntil(() => m_endTurn);
        m_isBoardPhase = false;

        // Unsubscribes everything that was subscribed at the start of the phase so taps outside
        // the board phase do nothing.
        m_battle.PlayerMonsters.ForEach(m => m.MonstersCard.SkillPressed -= OnMonsterTappedActivatedSkill);
        m_battle.PlayerMonsters.ForEach(m => m.MonstersCard.RevivePressed -= OnMonsterRevivePressed);
        m_battle.PlayerMonsters.ForEach(m => m.Populator.ToggleReviveButton(false));
        m_selectedMonster.MonstersCard.AttackPressed = null;
        matching.MatchChosen -= OnMatchChosen;
        matching.GemsPopped -= OnBoardGemsPopped;
        matching.MatchFinished -= OnBoardMatched;
    }

    /// <summary>
    /// Shows the pick-target animation, clears the previous selection and removes revive prompts if
    /// a monster died and no revive was used. A single defender is picked without a popup.
    /// </summary>
    public override IEnumerator TargetPhase()
    {
        this.PlayAttackPickTargetAnimSeq();
        m_selectedMonster = null;
        if (m_monsterDiedCount > 0 && !m_reviveUsed)
        {
            this.HideAllRevivesFromDead();
        }
        List<Monster> targets = new List<Monster>();
        m_battle.GetDefendingMonsters(Player.Type.Human, targets);

        if (targets.Count == 1)
        {
            m_selectedMonster = targets[0];
            this.CancelTargetingAnimation();
        }
        else
        {
            //overlay non-available monsters
            DefocusMonsters((Monster m) => { return targets.Contains(m) == false; }, m_battle.OpponentMonsters);

            m_battle.PlayerMonsters.ForEach(m => 
            {
                if (m != m_battle.PlayerMonster)
                {
                    m.Defocus(true);
                }

                m.DisableSkillCast(true);
            });

            //add listeners for getting info about which monsters were clicked
            for (int i = 0; i < targets.Count; ++i)
            {
                targets[i].MonstersCard.CardPressed += OnMonsterTappedSelect;
            }

            //show popup
            PickAttackerScreen popup = WindowManager.Instance.ShowPopup("PickAttacker") as PickAttackerScreen;
            //wait for monster to be selected or player cancels
            yield return new WaitUntil(() => m_selectedMonster || popup.Canceled);
            this.CancelTargetingAnimation();

            //finished, hide popup
            popup.Close();

            //remove listeners
            for (int i = 0; i < targets.Count; ++i)
            {
                targets[i].MonstersCard.CardPressed -= OnMonsterTappedSelect;
            }
        }

        if (m_selectedMonster != null)
        {
            this.MonsterToAttackSelected(m_selectedMonster);
        }

        //there is a bug sometimes when coming from the game hub skill selection. this will help reduce the amount
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Clears the behaviour's targets and pushes a board lock so gems cannot be matched while
    /// targeting. It marks which monsters can be targeted and waits for a tap or a cancel. With no
    /// selectable targets it does not wait at all, and the behaviour keeps no targets. Focus and
    /// skill casting are restored, and the battle flow queue is processed before the lock is
    /// popped, keeping the push and pop balanced.
    /// </summary>
    public override IEnumerator SelectTargetForSkill(Skills.SkillBehaviour behaviour)
    {
        m_behaviour = behaviour;
        m_behaviour.Targetting.Clear();

        m_board.PushLock();

        m_battle.PlayerMonsters.ForEach(m => m.DisableSkillCast(true));

        List<Monster> selectableTargets = new List<Monster>();
        m_behaviour.Targetting.AvailableSelectableTargets(selectableTargets);
        this.DefocusMonsters((Monster m) => { return selectableTargets.Contains(m) == false; }, m_battle.OpponentMonsters);
        this.DefocusMonsters((Monster m) => { return selectableTargets.Contains(m) == false; }, m_battle.PlayerMonsters);

        this.SkillTargettingStarted(selectableTargets);

        //add listeners for getting info about which monsters were clicked
        for (int i = 0; i < selectableTargets.Count; ++i)
        {
            selectableTargets[i].MonstersCard.CardPressed += this.OnTargetSelect;
        }

        if (selectableTargets.Count > 0)
        {
            yield return new WaitUntil(() => m_cancelledTargetPopup || m_behaviour.Targets.Count > 0);
        }

        this.CancelTargetingAnimation();

        //remove listeners
        for (int i = 0; i < selectableTargets.Count; ++i)
        {
            selectableTargets[i].MonstersCard.CardPressed -= this.OnTargetSelect;
        }

        yield return this.SkillTargettingFinished(selectableTargets);

        m_battle.OpponentMonsters.ForEach(m => m.Defocus(false));
        m_battle.PlayerMonsters.ForEach(m => m.Defocus(false));
        m_battle.PlayerMonsters.ForEach(m => m.DisableSkillCast(false));

        yield return m_battleFlow.ProcessQueue();

        m_board.PopLock();
    }

    /// <summary>
    /// Shares m_selectedMonster with PickPhase, so it holds the attacker or the defender depending
    /// on which phase ran last.
    /// </summary>
    public override Monster SelectedTarget
    {
        get
        {
            return m_selectedMonster;
        }
    }

    private void OnCancelled()
    {
        m_cancelledTargetPopup = true;
    }

    /// <summary>
    /// Caches the monster for the later behaviours of the same skill; the wait in
    /// SelectTargetForSkill ends once the behaviour's Targets list is non-empty.
    /// </summary>
    private void OnTargetSelect(MonsterCard monsterCard)
    {
        m_cachedSelectableTarget = monsterCard.Monster;
        m_behaviour.Targetting.AddSelectable(m_cachedSelectableTarget);
    }

    /// <summary>
    /// Sets CanBeTargetted false where the condition holds and true elsewhere, and returns true if
    /// at least one monster stayed targetable. For example, a condition that excludes two of three
    /// monsters still returns true.
    /// </summary>
    private bool DefocusMonsters(System.Predicate<Monster> condition, List<Monster> monsters)
    {
        var wasDefocused = false;

        for (var i = 0; i < monsters.Count; i++)
        {
            var monster = monsters[i];

            //these monsters will not be affected by the player's actions, so fade them out
            if (condition(monster))
            {
                monster.CanBeTargetted = false;
            }
            else
            {
                monster.CanBeTargetted = true;

                wasDefocused = true;
            }
        }

        return wasDefocused;
    }

    /// <summary>
    /// In immortal mode the monster is queued for a heal instead. Otherwise the loop returns as
    /// soon as another monster is alive, so the loss is queued only when the dying monster was the
    /// last one alive, for example the third of three after the other two have died.
    /// </summary>
    private void OnMonsterDied(Health health)
    {
        if (NUF.ImmortalEnabled())
        {
            BattleFlow bf = m_battle.GetComponent<BattleFlow>();
            bf.EnqueueLast(this.DoImmortalNUF(health));
            return;
        }

        Monster lastMonster = null;

        //Check if ALL monsters are dead -> END THE GAME
        foreach (Monster monster in m_battle.PlayerMonsters)
        {
            if (object.ReferenceEquals(monster.Health, health))
            {
                lastMonster = monster;
            }
            else if (monster.Health.Dead == false)
            {
                return;
            }
        }

        StartCoroutine(DeathCoroutine(lastMonster, 0));
    }

    /// <summary>
    /// The count always increases. A revive is offered unless one was already used, immortal mode
    /// is on, or the battle is a Vault battle.
    /// </summary>
    private void OnMonsterDeath(Monster monster)
    {
        ++m_monsterDiedCount;
        if (m_reviveUsed || NUF.ImmortalEnabled() || Battle.Instance.BattleContext.BattleType == BattleType.Vault)
        {
            return;
        }
        StartCoroutine(this.ReviveRoutine(monster));
    }

    /// <summary>
    /// After a one-second pause it swaps the skull for the revive animation. After one more frame
    /// it shows the populator's button only during the player's own board phase (AttackerPlayer 0),
    /// while the card's button is always shown.
    /// </summary>
    private IEnumerator ReviveRoutine(Monster monster)
    {
        yield return new WaitForSeconds(1);
        monster.MonstersCard.HideSkull(true);
        monster.Populator.InstantiateReviveAnimation();
        yield return null;
        monster.Populator.ToggleReviveButton(Battle.Instance.AttackerPlayer == 0 && m_isBoardPhase);
        monster.MonstersCard.ToggleReviveButton(true);
    }

    /// <summary>
    /// Ignored while a skill is being cast.
    /// </summary>
    private void OnMonsterRevivePressed(Monster monster)
    {
        if (!m_canActivateSkills)
        {
            return;
        }

        StartCoroutine(this.ReviveCoroutine(monster));
    }

    /// <summary>
    /// Declining leaves the revive UI in place so the player can try again. Accepting removes that
    /// UI, plays the effects, rumble, voice and audio across two half-second pauses, heals the
    /// monster to full, hides the prompts on the other dead monsters and uses up the battle's
    /// revive.
    /// </summary>
    private IEnumerator ReviveCoroutine(Monster monster)
    {
        RevivePopup.Instance.Open(monster);

        yield return new WaitUntil(() => RevivePopup.Instance.Decision != RevivePopup.UserDecision.Deciding);

        if (RevivePopup.Instance.Decision == RevivePopup.UserDecision.Accepted)
        {
            monster.Populator.DestroyReviveAnimation();
            monster.MonstersCard.HideSkull(false);
            monster.MonstersCard.ToggleReviveButton(false);

            yield return new WaitForSeconds(0.5f);

            monster.Populator.InstantiateReviveFX();
            monster.GetComponent<MonsterRumbler>().DoNormalRumble(0.2f);
            Singleton<AudioMonsterVoiceManager>.Instance.PlayerMonsterVoice(monster.Definition, 100, monster.gameObject);
            SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(AudioTriggerIDs.Instance.BattleUI.Revive);

            yield return new WaitForSeconds(0.5f);

            monster.Health.Heal((int)monster.Health.MaxHealth);

            this.HideAllRevivesFromDead();

            m_reviveUsed = true;
        }
    }

    private void HideAllRevivesFromDead()
    {
        m_battle.PlayerMonsters.ForEach(m => 
        {
            if (m.Health.Dead)
            {
                m.Populator.DestroyReviveAnimation();
                m.MonstersCard.HideSkull(false);
                m.MonstersCard.ToggleReviveButton(false);
            }
        });
    }

    /// <summary>
    /// Starts the revive tutorial step only when none is showing, waits until it closes, then heals
    /// the monster to full after half a second.
    /// </summary>
    private IEnumerator DoImmortalNUF(Health health)
    {
        if (SceneSingleton<TutorialView>.Instance.Viewing == false)
        {
            TutorialManager.ExecuteStep(m_reviveStep);
        }
        yield return new WaitUntil(()=> SceneSingleton<TutorialView>.Instance.Viewing == false);
        yield return new WaitForSeconds(0.5F);
        health.Heal((int)health.MaxHealth);
    }

    /// <summary>
    /// Queues the loss at the end of the battle flow rather than running it here, so steps already
    /// queued finish first.
    /// </summary>
    private IEnumerator DeathCoroutine(Monster lastMonster, int damage)
    {
        BattleFlow flow = m_battle.GetComponent<BattleFlow>();

        flow.EnqueueLast(SceneSingleton<Battle>.Instance.WaveBattleOver(BattleVictoryType.Lost, lastMonster, damage));
        yield break;
    }

    /// <summary>
    /// Each match uses one turn while moves remain. WaitForAttackNumber is true only when exactly
    /// one turn is left: with Turns at 3, the first match leaves 2 (false), the second 1 (true) and
    /// the third 0 (false). Without moves the count is set straight to zero.
    /// </summary>
    private void OnMatchChosen(List<Gem> matches)
    {
        if (m_analytics != null) m_analytics.OnMatchChosen(matches.Count);

        if (SceneSingleton<Board>.Instance.MovesAvailable())
        {
            m_battle.PlayerMonster.BoardMatched();
            RemainingTurnCount--;
            Log.Debug("RemainingTurnCount {0}", RemainingTurnCount);
            //if player has left turns, MatchingState should be ready to continue
            m_board.Matching.WaitForAttackNumber = (RemainingTurnCount == 1);
        }
        else
        {
            Log.Error("No more moves! This is a BUG! FIX IT!");
            this.RemainingTurnCount = 0;
        }
    }

    private void OnBoardGemsPopped(int gemCount)
    {

    }

    /// <summary>
    /// When the turns reach zero, it signals the attack button, unsubscribes itself, locks the
    /// board and marks the board complete. Analytics, when set, record every match and also the end
    /// of the turn.
    /// </summary>
    private void OnBoardMatched(int gemCount)
    {
        if (RemainingTurnCount == 0)
        {
            //inform the player they should finish their turn
            this.AttackButtonWillShow();
            m_board.Matching.MatchFinished -= OnBoardMatched;
            m_board.PushLock();
            m_boardCompleted = true;
        }

        if (m_analytics != null)
        {
            m_analytics.OnMatchingFinished(gemCount);

            if (RemainingTurnCount == 0)
                m_analytics.OnTurnFinished();
        }
    }

    /// <summary>
    /// Refused while actions are locked, which leaves BoardPhase waiting for another press.
    /// </summary>
    private bool OnEndTurnClicked(Monster monster)
    {
        if (this.LockAllActions)
        {
            return false;
        }
        m_endTurn = true;
        return true;
    }
}
