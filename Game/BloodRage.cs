/// <summary>
/// Holds an attack speed bonus, a damage bonus and a timestamp, all readonly and fixed once the
/// constructor sets them.
/// </summary>
public class BloodRage
{
    
    public readonly float attackSpeedBonus;
    public readonly float damageBonus;
    
    public readonly int bloodRageTimestamp;
    
    public BloodRage(float attackSpeedBonus, float damageBonus, int bloodRageTimestamp)
    {
        this.attackSpeedBonus = attackSpeedBonus;
        this.damageBonus = damageBonus;
        this.bloodRageTimestamp = bloodRageTimestamp;
    }
}
