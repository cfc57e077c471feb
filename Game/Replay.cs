/*
 * Holds the summary of one recorded battle and turns it into, and back from, a single
 * colon-separated text record. SerializeToStringV01 appends the fields in a fixed order and ends
 * with a trailing colon. FromStringV01 reads them back in that same order, so the two methods must
 * change together. The first nine fields are required when reading. Each later field is read only
 * if it is present, so shorter records load with the remaining fields left at their defaults.
 */
using System;
using System.Text;

public class Replay
{
    public long battleId;
    public int opponentId;
    public long timeOfAttackInMilliseconds;
    public int goldLooted;
    public int beerLooted;
    public int nectarLooted;
    public bool seen;
    public int starsEarned;
    public string name;
    public int crowns;
    public bool won;
    /// <summary>
    /// Starts empty rather than null, so a record that has no guild field still reads back with an
    /// empty guild name.
    /// </summary>
    public string guildName = string.Empty;
    public bool revenged;
    public string version;
    public int leagueType;
    public int playersCrowns;
    public int damage;
    public int level;
    public ReplayType type;
    public bool replayAvailable;
    public int guildEmblemId;
    public int warPoints;


    public Replay()
    {

    }

    /// <summary>
    /// Both seen and revenged start false for a new battle, and replayAvailable is not set here, so
    /// it stays false.
    /// </summary>
    public Replay(long battleId, int opponentId, bool won, long timeOfAttackInMilliseconds, int goldLooted, 
                int beerLooted, int nectarLooted, int starsEarned, string name, int crowns, string version, int leagueType, 
                int playerCrowns, int damage, int level,ReplayType type, string guildName, int guildEmblemId, int warPoints)
    {
        this.battleId = battleId;
        this.opponentId = opponentId;
        this.won = won;
        this.timeOfAttackInMilliseconds = timeOfAttackInMilliseconds;
        this.goldLooted = goldLooted;
        this.beerLooted = beerLooted;
        this.nectarLooted = nectarLooted;
        this.starsEarned = starsEarned;
        this.name = name;
        this.crowns = crowns;
        this.seen = false;
        this.revenged = false;
        this.version = version;
        this.leagueType = leagueType;
        this.playersCrowns = playerCrowns;
        this.damage = damage;
        this.level = level;
        this.type = type;
        this.guildName = guildName;
        this.guildEmblemId = guildEmblemId;
        this.warPoints = warPoints;
    }

    /// <summary>
    /// The field order here differs from the constructor's parameter order, and the reader follows
    /// this order. Booleans are written as 0 or 1, and the enum is written as its integer value.
    /// </summary>
    public void SerializeToStringV01(StringBuilder output)
    {
        string divider = ":";
        output.Append(battleId.ToString());
        output.Append(divider);
        output.Append(timeOfAttackInMilliseconds.ToString());
        output.Append(divider);
        output.Append(goldLooted.ToString());
        output.Append(divider);
        output.Append(beerLooted.ToString());
        output.Append(divider);
        output.Append(seen == false ? "0" : "1");
        output.Append(divider);
        output.Append(starsEarned.ToString());
        output.Append(divider);
        // name, version and guildName are written unchanged, so they must not contain a colon;
        // otherwise every following field would be read from the wrong position.
        output.Append(name);
        output.Append(divider);
        output.Append(crowns.ToString());
        output.Append(divider);
        output.Append(won == false ? "0" : "1");
        output.Append(divider);
        output.Append(opponentId.ToString());
        output.Append(divider);
        output.Append(revenged == false ? "0" : "1");
        output.Append(divider);
        output.Append(version);
        output.Append(divider);
        output.Append(leagueType.ToString());
        output.Append(divider);
        output.Append(playersCrowns.ToString());
        output.Append(divider);
        output.Append(damage.ToString());
        output.Append(divider);
        output.Append(nectarLooted.ToString());
        output.Append(divider);
        output.Append(level.ToString());
        output.Append(divider);
        output.Append(((int)type).ToString());
        output.Append(divider);
        output.Append(replayAvailable == false ? "0" : "1");
        output.Append(divider);
        output.Append(guildName);
        output.Append(divider);
        output.Append(guildEmblemId.ToString());
        output.Append(divider);
        output.Append(warPoints.ToString());
        // The trailing divider makes Split return one extra empty element at the end, which the
        // reader's length checks allow for.
        output.Append(divider);
    }

    public static Replay FromStringV01(string data)
    {
        Replay r = new Replay();

        // A null or empty record gives a default Replay instead of throwing.
        if (data == null || data == string.Empty)
        {
            return r;
        }

        char divider = ':';

        string[] splitedData = data.Split(divider);

        int actualData = 0;

        // The first nine fields are parsed without length checks. A record with fewer fields
        // throws IndexOutOfRangeException, and a non-numeric value makes Parse throw
        // FormatException.
        r.battleId = long.Parse(splitedData[actualData++]);
        r.timeOfAttackInMilliseconds = long.Parse(splitedData[actualData++]);
        r.goldLooted = int.Parse(splitedData[actualData++]);
        r.beerLooted = int.Parse(splitedData[actualData++]);
        r.seen = (int.Parse(splitedData[actualData++]) == 1);
        r.starsEarned = int.Parse(splitedData[actualData++]);
        r.name = splitedData[actualData++];
        r.crowns = int.Parse(splitedData[actualData++]);
        r.won = (int.Parse(splitedData[actualData++]) == 1);
        // Each optional field is read only while at least one element follows it, which skips the
        // empty element after the trailing colon. A full record of 22 fields splits into 23
        // elements, so the last field, at index 21, passes because 22 < 23.
        if (actualData + 1 < splitedData.Length)
        {
            r.opponentId = int.Parse(splitedData[actualData++]);
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.revenged = (int.Parse(splitedData[actualData++]) == 1);
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.version = splitedData[actualData++];
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.leagueType = int.Parse(splitedData[actualData++]);
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.playersCrowns = int.Parse(splitedData[actualData++]);
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.damage = int.Parse(splitedData[actualData++]);
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.nectarLooted = int.Parse(splitedData[actualData++]);
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.level = int.Parse(splitedData[actualData++]);
        }
        if(actualData + 1 < splitedData.Length)
        {
            r.type = (ReplayType)int.Parse(splitedData[actualData++]);
        }
        if(actualData + 1 < splitedData.Length)
        {
            r.replayAvailable = (splitedData[actualData++] == "1");
        }
        if(actualData + 1 < splitedData.Length)
        {
            r.guildName = splitedData[actualData++];
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.guildEmblemId = int.Parse(splitedData[actualData++]);
        }
        if (actualData + 1 < splitedData.Length)
        {
            r.warPoints = int.Parse(splitedData[actualData++]);
        }
        return r;
    }

    /// <summary>
    /// GuildBattle has no explicit value and so takes 2. Records store these integers, so existing
    /// members must keep their numbers.
    /// </summary>
    public enum ReplayType
    {
        Normal = 0,
        Ghost = 1,
        GuildBattle,
    }
}
