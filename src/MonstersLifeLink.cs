/// <summary>
/// Two monsters sharing their lives: both hold the link until either side detaches it.
/// </summary>
public class MonstersLifeLink
{
    public Monster LinkedMonster1 { get; private set; }
    public Monster LinkedMonster2 { get; private set; }

    public MonstersLifeLink(Monster monster1, Monster monster2)
    {
        LinkedMonster1 = monster1;
        LinkedMonster2 = monster2;
    }

    public void Attach()
    {
        LinkedMonster1.CombatBehaviours.AttachLifeLink(this);
        LinkedMonster2.CombatBehaviours.AttachLifeLink(this);
    }

    public void Detach()
    {
        LinkedMonster1.CombatBehaviours.DetachLifeLink(this);
        LinkedMonster2.CombatBehaviours.DetachLifeLink(this);
    }
}
