/*
 * Parses the alliance raid shield. CreateFromDataTree starts from a default shield and fills only
 * the keys present. ShieldActive is recomputed against TimeService.ComputedCurrentServerTime on
 * every read, so one instance turns inactive by itself once the end time passes, with no further
 * update.
 */
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    /// <summary>
    /// The alliance's raid shield, from the "raid_shield" message: when it ends, how long a bought
    /// shield lasts, and the member who bought the current one (null when none did).
    /// </summary>
    public class RaidShield
    {
        public class Member
        {
            public long MemberFenbelioId;
            public string MemberAlias;
            public bool MemberIsVIP;
        }

        public DateTime ShieldPurfiyEndDate { get; private set; }
        public int ShieldLengthHour { get; private set; }
        public Member ShieldPurchaseMember { get; private set; }

        public bool ShieldActive { get { return ShieldPurfiyEndDate > MM.Online.Services.TimeService.ComputedCurrentServerTime; } }
        public bool IsPurchasedByMember { get { return ShieldPurchaseMember != null; } }

        public RaidShield()
        {
            // MinValue makes a shield without an "end" key read as inactive, since any later
            // server time beats it.
            ShieldPurfiyEndDate = DateTime.MinValue;
        }

        public static RaidShield CreateFromDataTree(IDictionary<string, object> dataTree)
        {
            RaidShield shield = new RaidShield();
            long end;
            int length;
            IDictionary<string, object> member;
            if (dataTree.TryGetTypedValue("end", out end))
                shield.ShieldPurfiyEndDate = end.EpochTimeToUTCTime();
            if (dataTree.TryGetTypedValue("length_hours", out length))
                shield.ShieldLengthHour = length;
            // A buyer is created only when the "member" sub-tree exists. Its own keys are optional
            // and default to 0, null and false.
            if (dataTree.TryGetTypedValue("member", out member))
            {
                Member buyer = new Member();
                member.TryGetTypedValue("user_id", out buyer.MemberFenbelioId);
                member.TryGetTypedValue("alias", out buyer.MemberAlias);
                member.TryGetTypedValue("vip", out buyer.MemberIsVIP);
                shield.ShieldPurchaseMember = buyer;
            }
            return shield;
        }
    }
}
