/*
 * Charge-based activated skill for one monster. Gems raise its charge up to ChargeAmount, and once
 * it is charged, Activate fires each skill behaviour that has targets and empties the charge.
 * Construct must run first: it creates one SkillBehaviour per definition entry and wires each
 * behaviour's deactivation to SkillDischarged. Listeners follow progress through the Action
 * fields, which start as empty lambdas so they can be invoked without null checks. Charge values
 * are kept in wrapper types and converted on every read and write.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Definitions;

namespace Skills
{
    public class ActivatedSkill : ScriptableObject, ISkill
    {
        private ObfuscatedInt m_currentCharge = (ObfuscatedInt)0;
        private ObfuscatedInt m_chargeAmount;

        public System.Action<ActivatedSkill> SkillStartActivation = (ActivatedSkill a) => { };
        public System.Action<ActivatedSkill> SkillActivated = (ActivatedSkill a) => { };

        public System.Action<ActivatedSkill> SkillCharged = (ActivatedSkill a) => { };
        public System.Action<ActivatedSkill> SkillDischarged = (ActivatedSkill a) => { };

        public System.Action<ActivatedSkill, List<Gem>> SkillCharging = (ActivatedSkill a, List<Gem> b) => { };
        public System.Action<ActivatedSkill, int, int> SkillChargeChanged = (ActivatedSkill a, int b, int c) => { };

		public ActivatedSkillDefinition Definition = null;

        /// <summary>
        /// True once CurrentCharge reaches ChargeAmount, so a ChargeAmount of zero or less counts
        /// as charged from the start.
        /// </summary>
        public bool Charged
        {
            get { return CurrentCharge >= ChargeAmount; }
        }

        public int ChargeAmount
        {
            get { return (int)m_chargeAmount; }
            private set { m_chargeAmount = (ObfuscatedInt)value; }
        }

        public int CurrentCharge
        {
            get { return (int)m_currentCharge; }
            private set { m_currentCharge = (ObfuscatedInt)value; }
        }

        public int SkillOrderWeight { get; private set; }

        public List<SkillBehaviour> SkillBehaviours { get; private set; }

        public Monster CastingMonster { get; private set; }

        /// <summary>
        /// True if any behaviour is active; false when there are no behaviours.
        /// </summary>
        public bool Activated 
		{
			get
			{
				for(int index = 0; index < SkillBehaviours.Count; ++index)
				{
					if(SkillBehaviours[index].Active)
					{
						return true;
					}
				}
				return false;
			}
		}

        public bool CastsPerTurn
        {
            get
            {
                for (int index = 0; index < SkillBehaviours.Count; ++index)
                {
                    if (SkillBehaviours[index].Definition.CastsPerTurn)
                    {
                        return true;
                    }
                }
                return false;                
            }
        }

        public ActivatedSkill Construct(Monster monster, ActivatedSkillDefinition definition, int chargeAmount)
        {
            ChargeAmount = chargeAmount;
            CastingMonster = monster;
            Definition = definition;
            SkillBehaviours = new List<SkillBehaviour>();

            foreach (SkillBehaviourDefinition skillDefinition in definition.Behaviour)
            {
                SkillBehaviour newSkillBehaviour = SkillBehaviour.CreateInstance<SkillBehaviour>().Construct(monster, skillDefinition);
                newSkillBehaviour.Deactivated = (SkillBehaviour s) =>
                {
                    SkillDischarged(this);
                };
                SkillBehaviours.Add(newSkillBehaviour);
            }

            SetSkillOrderWeight();

            return this;
        }

        /// <summary>
        /// Destroys the behaviour instances that Construct created for this skill.
        /// </summary>
        void OnDestroy()
        {
            SkillBehaviours.ForEach(b =>
            {
                Destroy(b);
            });
            CastingMonster = null;
            Definition = null;
        }

        /// <summary>
        /// The charge is reported to SkillChargeChanged before it is clamped. For example, a charge
        /// of 3 discharged by 5 is reported as 3 to -2, then stored as 0, and SkillDischarged
        /// fires.
        /// </summary>
        public void Discharge(int amount)
        {
            int oldValue = CurrentCharge;
            CurrentCharge -= amount;
            SkillChargeChanged(this, oldValue, CurrentCharge);
            if(CurrentCharge <= 0)
            {
                CurrentCharge = 0;
                SkillDischarged(this);
            }
        }

        /// <summary>
        /// Returns the charge left over for other uses: all of amount when already charged,
        /// otherwise the excess beyond ChargeAmount. For example, with a charge of 8 of 10 and an
        /// amount of 5, the charge becomes 13, toAdd is 3, the charge clamps to 10, and 3 is
        /// returned.
        /// </summary>
        public int Charge(int amount, List<Gem> gems)
        {
            if(Charged)
            {
                return amount;
            }
            // A zero amount returns the shortfall as a negative number (7 of 10 returns -3) and
            // avoids dividing by amount below.
            if (amount == 0)
            {
                return CurrentCharge - ChargeAmount;
            }

            int toAdd = 0;
            int oldCharge = CurrentCharge;
            CurrentCharge += amount;
            if (CurrentCharge >= ChargeAmount)
            {
                toAdd = Mathf.Clamp(CurrentCharge - ChargeAmount, 0, amount);
                CurrentCharge = Mathf.Clamp(CurrentCharge, 0, ChargeAmount);
            }

            // Integer division decides how many gems are consumed. From 0 with an amount of 5 and
            // a ChargeAmount of 3, (3-2)/5 is 0, so no gems are taken. From 8 of 10 with an amount
            // of 5, (10-3)/5 is 1, so all gems are taken.
            int gemsToRemove = Mathf.Clamp(((CurrentCharge - toAdd) / amount) * gems.Count, 0, gems.Count);
            // Listeners receive the consumed gems before they are removed, in place, from the
            // caller's list.
            SkillCharging(this, gems.GetRange(0, gemsToRemove));
            SkillChargeChanged(this, oldCharge, CurrentCharge);
            gems.RemoveRange(0, gemsToRemove);

            if (Charged)
            {
                SkillCharged(this);
            }

            return toAdd;
        }

        /// <summary>
        /// Only behaviours with at least one target are activated; the charge is reset and
        /// SkillActivated is raised only if at least one was activated.
        /// </summary>
        public bool Activate()
        {
            bool activated = false;
            for (int index = 0; index < SkillBehaviours.Count; ++index)
            {
                SkillBehaviour skillBehaviour = SkillBehaviours[index];
                if (skillBehaviour.Targets.Count > 0)
                {
                    skillBehaviour.Activate();
                    activated = true;
                }
            }

            if (activated)
            {
                CurrentCharge = 0;
                SkillActivated.Invoke(this);
            }

            return activated;
        }

        /// <summary>
        /// Per-turn casting runs only for behaviours that have targets and are active.
        /// </summary>
        public void TurnCast()
        {
            for (int index = 0; index < SkillBehaviours.Count; ++index)
            {
                SkillBehaviour skillBehaviour = SkillBehaviours[index];
                if (skillBehaviour.Targets.Count > 0 &&
                    skillBehaviour.Active)
                {
                    skillBehaviour.TurnCast();
                }
            }
        }

        /// <summary>
        /// The weight is the highest Order among behaviours that have an order definition, and
        /// never less than 0; it is 0 when no behaviour has one.
        /// </summary>
        void SetSkillOrderWeight()
        {
            var order = 0;

            for (int index = 0; index < SkillBehaviours.Count; ++index)
            {
                var skb = SkillBehaviours[index];

                if (skb.SkillOrderDefinition == null) continue;

                if (skb.SkillOrderDefinition.Order > order)
                    order = skb.SkillOrderDefinition.Order;
            }

            SkillOrderWeight = order;
        }
    }   
}
