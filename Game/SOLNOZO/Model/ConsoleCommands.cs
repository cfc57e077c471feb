/*
 * Implements the in-game developer console commands and a provider that fetches guild war data
 * from the network. Register binds each command name to a private static handler plus its help
 * text; each handler reads its parameters from args[1] onward, checks the scene it needs through
 * the helper getters, then changes player data or the scene directly and reports through
 * EngineConsole.Print. Building placement, test battles and replays reuse GameManager handlers
 * rather than going through the server. GuildWarDataProvider wraps network requests in callbacks,
 * keeps the latest war member list and war in fields, and filters wars by season before handing
 * results to the caller's callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using SOLNOZO.Model;
using DalviVan;

/// <summary>
/// Registers all commands that can be accesed from ingame console.
/// </summary>
public class ConsoleCommands
{
	/// <summary>
	/// Help text appended to the troop commands' usage; the ids that are actually accepted come
	/// from CheckIfTroopIdAllowed, which also accepts 27 and 29.
	/// </summary>
	private const string troopsIdList = "Troops by id:\n" +
		"TROOP_TYPE_WARRIOR = 1\n" +
		"TROOP_TYPE_ARCHER = 2\n" +
		"TROOP_TYPE_BEAR = 3\n" +
		"TROOP_TYPE_ASSASSIN = 4\n" +
		"TROOP_TYPE_FLYING_GOBLIN = 5\n" +
		"TROOP_TYPE_BONE_CRUSHER = 6\n" +
		"TROOP_TYPE_WALL_BREAKER = 10\n" +
		"TROOP_TYPE_FAIRIES = 11\n" +
		"TROOP_TYPE_SORCERESS = 12\n" +
		"TROOP_TYPE_PIG_TANK = 13\n" +
		"TROOP_TYPE_LOKI = 16\n" +
		"TROOP_TYPE_TRUMPETER = 17\n" +
		"TROOP_TYPE_DWARF = 21\n" +
		"TROOP_TYPE_SHAMAN = 22\n" +
		"TROOP_TYPE_LOKI2 = 23\n" +
		"TROOP_TYPE_RANGERS_POD = 24\n" +
        "TROOP_TYPE_RANGER = 25";

    private const string heroesIdList = "\n" +
        "Thor = 0\n" +
        "Fenrir = 1\n" +
        "Valkyrie = 2";

    public ConsoleCommands()
    {

    }
	/// <summary>
	/// Must run once before the console can dispatch any of these names; the third argument is the
	/// help text shown for that command.
	/// </summary>
	public static void Register()
	{
		EngineConsole.RegisterCommand("changeurl", ChangeUrl, "Change server's URL");
		EngineConsole.RegisterCommand("getserverinfo", GetServerInfo, "Get server information");
		EngineConsole.RegisterCommand("toggledebuglog", ToggleDebugLog, "Toggles debug log output");
		EngineConsole.RegisterCommand("memstats", MemStats, "Memory statistics");

        EngineConsole.RegisterCommand("g_drawgrid", DrawGrid, "Draw a grid on the map.\nUsage:\ng_drawgrid 1\ng_drawgrid 0");
        EngineConsole.RegisterCommand("p_addtroop", AddTroop,
        "Adds new troop.\nUsage:\np_addtroop <troopId>\np_addtroop <troopId> <quantity>\n" + troopsIdList);
        EngineConsole.RegisterCommand("p_addguildtroop", AddGuildTroop,
        "Adds new troop to guild house.\nUsage:\np_addguildtroop <troopId>\np_addguildtroop <troopId> <quantity>\n" + troopsIdList);
        EngineConsole.RegisterCommand("p_addgrave", AddGrave,
        "Adds new graves.\nUsage:\np_addgrave <quantity>");
        EngineConsole.RegisterCommand("p_addbuilding", AddBuilding, "Adds new building.\nUsage:\np_addbuilding <type>");
        EngineConsole.RegisterCommand("b_selfattack", AttackSelf, "Start a battle with yourself.\nUsage:\nb_selfattack [optional]<difficulty>\n Normal = 0\n Hard = 1\n Master = 2");
        EngineConsole.RegisterCommand("b_replay", ReplayBattle,
        "Start replay. Usage:\n" +
        "b_replay - start a replay of battle you just finished\n" +
        "b_replay -id <ID> - start replay of battle with ID\n" +
        "b_replay -f - opens Open File Panel to chose file with uncompressed replay (avaliable only in Unity Editor)");
        EngineConsole.RegisterCommand("p_addhero", AddHero, "Add hero of given type. Usage: p_addhero <type>");
        EngineConsole.RegisterCommand("p_progressQuest", ProgressQuest, "Automatically skips the current quest chapter");

        EngineConsole.RegisterCommand("h_setlevel", SetHeroLevel, "Sets the level of chosen hero, or all of them, to given value.\nUsage:\nh_setlevel <targetLvl>\nh_setlevel <targetLvl> <heroId>" + heroesIdList);
        EngineConsole.RegisterCommand("h_showItem", ShowItemStats, "Writes item set stats to files (named after heroes) in selected folder");
        EngineConsole.RegisterCommand("m_printpolyval", PrintPolynomialValues, "Print out list of values from polynomial");
        EngineConsole.RegisterCommand("o_getpackoffer", GetPackOffer, "Print out list of values from polynomial");

        EngineConsole.RegisterCommand("p_getsetitem", GetSetItem, "Print out the serialized set item\np_getsetitem <itemType> <heroId> [optional]<setId>\n");
        EngineConsole.RegisterCommand("o_boardgamecontent", UnlockExclusiveContent, "Unlocks exclusive boardgame content\n");

        EngineConsole.RegisterCommand("p_updatetemplates", UpdateTemplate, "Updates a template\np_updatetransaction <tavernId> <templateId> <template>\n");
    }

    #region Actual commands

    /// <summary>
    /// Needs at least one parameter; with none the command does nothing. The game quits before the
    /// new base URL is stored.
    /// </summary>
    private static void ChangeUrl(string[] args)
	{
		if (args.Length > 1)
		{
			GameManager.Quit();
			string url = args[1];
			GameManager.BaseUrl = url;
		}
	}

	private static void GetServerInfo(string[] args)
	{
		GameManager.Instance.GetServerInfo(null, System.String.Empty);
    }

	private static void ToggleDebugLog(string[] args)
	{
		Debug.isDebugBuild = !Debug.isDebugBuild;
		EngineConsole.Print("debug log : " + Debug.isDebugBuild);
	}

	/// <summary>
	/// Profiler.enabled is saved, forced on while reading, then restored, so the command leaves
	/// profiling as it found it. Values are bytes divided by 1048576, e.g. 52428800 bytes prints as
	/// 50 MB.
	/// </summary>
	private static void MemStats(string[] args)
	{
		bool profileState = Profiler.enabled;
		Profiler.enabled = true;
		EngineConsole.Print("total allocated memory: " + Profiler.GetTotalAllocatedMemory() / (1024f * 1024f) + " MB");
		EngineConsole.Print("mono heap size: " + Profiler.GetMonoHeapSize() / (1024f * 1024f) + " MB");
		EngineConsole.Print("mono used size: " + Profiler.GetMonoUsedSize() / (1024f * 1024f) + " MB");
		Profiler.enabled = profileState;
	}

    /// <summary>
    /// Adds troops one by one until the count is reached or storage runs out. A missing or
    /// non-numeric id or count throws inside the try and prints "Syntax error".
    /// </summary>
    private static void AddTroop(string[] args)
    {
        EditMapManager emm = GetEditMapManager();
        if (emm == null)
        {
            return;
        }
        try
        {
            int troopId = int.Parse(args[1]);
            // Unsupported ids stop here after CheckIfTroopIdAllowed has printed its own message.
            if (!CheckIfTroopIdAllowed(troopId)) return;
            // Count defaults to 1, e.g. "p_addtroop 2" adds one archer and "p_addtroop 2 5" tries
            // to add five.
            int amount = args.Length > 2 ? int.Parse(args[2]) : 1;

            Player playerData = GameManager.GetPlayerData();
            for (int i = 0; i < amount; i++)
            {
                Troop troop = new Troop(troopId);

                // StoreTroop returns the building that took the troop, or null when no container
                // has room.
                Building storeResult = playerData.StoreTroop(troop);
                if (storeResult != null)
                {
                    // Outside the "Editor" scene the troop is also spawned visually, starting at
                    // the tavern's local position inside the building that stored it.
                    if (Application.loadedLevelName != "Editor")
                    {
                        Vector3 pos = emm.tavernBuilding.transform.localPosition;

                        emm.InstanciateTroop(troop, storeResult, pos);
                    }

                    EngineConsole.Print("Troop succesfully added");
                }
                else
                {
                    EngineConsole.Print("No space in troop container");
                    // Troops stored on earlier iterations stay stored; only the remaining ones are
                    // skipped.
                    return;
                }
            }
        }
        catch
        {
            EngineConsole.Print("Syntax error");
        }
    }

    /// <summary>
    /// Works in edit or attack scene; 0 hides the grid and any other integer builds it, so
    /// "g_drawgrid 5" behaves like "g_drawgrid 1".
    /// </summary>
    private static void DrawGrid(string[] args)
    {
        MapManager mm = GetMapManager();
        if (mm == null)
        {
            return;
        }
        try
        {
            int v = int.Parse(args[1]);
            if (v == 0)
            {
                mm.HideGrid(true);
            }
            else
            {
                mm.GenerateGrid(null);
            }
        }
        catch
        {
            EngineConsole.Print("Syntax error");
        }
    }

	/// <summary>
	/// Same parsing and id check as AddTroop, but troops only go into guild house storage and
	/// nothing is spawned in the scene.
	/// </summary>
	private static void AddGuildTroop(string[] args)
	{
        EditMapManager emm = GetEditMapManager();
        if (emm == null)
        {
            return;
        }
        try
        {
            int troopId = int.Parse(args[1]);
            if (!CheckIfTroopIdAllowed(troopId)) return;
            int amount = args.Length > 2 ? int.Parse(args[2]) : 1;

            Player playerData = GameManager.GetPlayerData();
            for (int i = 0; i < amount; i++)
            {
                Troop troop = new Troop(troopId);
                Building storeResult = playerData.StoreGuildTroop(troop);
                if (storeResult != null)
                {
                    EngineConsole.Print("Troop succesfully added to guildhouse");
                }
                else
                {
                    EngineConsole.Print("No guildhouse or no space left");
                    return;
                }
            }
        }
        catch
        {
            EngineConsole.Print("Syntax error");
        }
	}

	/// <summary>
	/// Requires exactly one parameter. If it is not a number, int.TryParse sets count to 0, so no
	/// graves are placed but "0 graves added!" is still printed.
	/// </summary>
	private static void AddGrave(string[] args)
	{
		EditMapManager emm = GetEditMapManager();
		if (emm == null)
		{
			return;
		}
		if (args.Length != 2)
		{
			EngineConsole.Print("Wrong number of arguments");
			return;
		}

		int count = 1;
		int.TryParse(args[1], out count);

		for (int i = 0; i < count; i++)
		{
			// Building type 23 with size 1 is placed per grave at a random free cell.
			PlaceBuilding(23, 1);
			// Both caches are cleared after every placement so the next TryMoveBuilding check sees
			// the building just inserted.
			GameManager.GetPlayerData().ClearGridCache();
			GameManager.GetPlayerData().ClearBuildingsCache();
		}

		EngineConsole.Print(string.Format("{0} graves added!", count));
	}

	/// <summary>
	/// Places one building of the given type at a random free cell; an unparsable type becomes 0
	/// through int.TryParse rather than keeping the default 1.
	/// </summary>
	private static void AddBuilding(string[] args)
	{
		EditMapManager emm = GetEditMapManager();
		if (emm == null)
		{
			return;
		}
		if (args.Length != 2)
		{
			EngineConsole.Print("Wrong number of arguments");
			return;
		}

		int type = 1;
		int.TryParse(args[1], out type);
		PlaceBuilding(type, 1);
		GameManager.GetPlayerData().ClearGridCache();
		GameManager.GetPlayerData().ClearBuildingsCache();
		EngineConsole.Print(string.Format("Building added!"));
	}

	/// <summary>
	/// The id is cast straight to HeroStats.Type, so an unparsable id becomes 0 (Thor in the help
	/// list). Heroes the player already owns are left untouched.
	/// </summary>
	private static void AddHero(string[] args)
	{
		if (args.Length != 2)
		{
			EngineConsole.Print("Wrong number of arguments");
			return;
		}

		int heroId = 0;
		int.TryParse(args[1], out heroId);
		HeroStats.Type heroType = (HeroStats.Type)heroId;
		Player playerData = GameManager.GetPlayerData();
		if (playerData.GetHero(heroType) != null)
		{
			EngineConsole.Print("Hero already unlocked");
		}
		else
		{
			playerData.AddHero(heroType);
			EngineConsole.Print("You've unlocked hero: " + heroType);
		}
	}

	/// <summary>
	/// If there's no space, it will wrap around
	/// </summary>
	/// <param name="type"></param>
	/// <param name="size"></param>
	private static void PlaceBuilding(int type, int size)
	{
		// Scans columns xStart..MAP_WIDTH-1, and in each column rows yStart..MAP_HEIGHT-1, so only
		// the area from the random start to the far edges is tried first. If nothing fits, a
		// second pass walks both coordinates from 41 down to 0. The first cell where
		// TryMoveBuilding succeeds gets a new level-1 building, which is instantiated in the edit
		// scene and inserted into player data.
		bool placed = false;

		int xStart = Random.Range(0, WorldStats.MAP_WIDTH);
		int yStart = Random.Range(0, WorldStats.MAP_HEIGHT);

		#region Try and place building in any (random) place on free map space
		for (int i = xStart; i < WorldStats.MAP_WIDTH; i++)
		{
			for (int j = yStart; j < WorldStats.MAP_HEIGHT; j++)
			{
				// Called with origin (0,0) and false flags, used here as a pure free-space test
				// for a size-by-size footprint at (i, j).
				if (GameManager.GetPlayerData().TryMoveBuilding(new Point(0, 0), new Point(i, j), size, false, false, false))
				{
					Building building = new Building(type, 1, 0, i, j, 0, 0L, 0L, false);
					GetEditMapManager().InstantiateBuilding(building, i, j);
					GameManager.GetPlayerData().InsertBuilding(building);
					return;
				}
			}
		}
		#endregion

		if (!placed)
		{
			#region Try and place building in free map space by going through the map in other direction
			for (int i = 41; i >= 0; i--)
			{
				for (int j = 41; j >= 0; j--)
				{
					if (GameManager.GetPlayerData().TryMoveBuilding(new Point(0, 0), new Point(i, j), size, false, false, false))
					{
						Building building = new Building(type, 1, 0, i, j, 0, 0L, 0L, false);
						GetEditMapManager().InstantiateBuilding(building, i, j);
						GameManager.GetPlayerData().InsertBuilding(building);
						return;
					}
				}
			}
			#endregion
		}
    }

    /// <summary>
    /// Difficulty defaults to 0 (Normal) and stays 0 if the parameter is not a number.
    /// </summary>
    private static void AttackSelf(string[] args)
    {
		EditMapManager emm = GetEditMapManager();
		if (emm == null)
		{
			return;
		}
        int diff = 0;
        if (args.Length > 1)
        {
            int.TryParse(args[1], out diff);
        }
		// The defender is rebuilt from the current player's serialized string, so the battle is
		// fought against a snapshot of your own base.
		StartTestBattleWithPlayer(Player.FromStringV01(GameManager.GetPlayerData().SerializeToStringV01(), false), diff);
    }

    /// <summary>
    /// "b_replay -id" without an id falls through to "Wrong arguments", because the -id branch
    /// needs a third argument. A non-numeric id throws in long.Parse and prints "Syntax error".
    /// </summary>
    private static void ReplayBattle(string[] args)
    {
        if (args.Length > 1)
        {
            if (args.Length > 2 && args[1] == "-id")
            {
                try
                {
                    GameManager.Instance.LoadAttackModeSceneForReplay(long.Parse(args[2]));
                }
                catch
                {
                    EngineConsole.Print("Syntax error");
                }                                
            }
            else if (args[1] == "-f")
            {
                EngineConsole.Print("This is avaliable only in Unity Editor");
            }
            else
            {
                EngineConsole.Print("Wrong arguments");
            }
        }
        else
        {
            // start a replay of current battle context (default when typing b_replay)
            if (GameManager.GetBattleContext() == null)
            {
                EngineConsole.Print("No battle stored currently.");
            }
            else if (GameManager.GetBattleContext().State != BattleContext.BattleState.Finished)
            {
                EngineConsole.Print("Current battle is not finished.");
            }
            else
            {
                // The stored battle is round-tripped through SerializeToStringV02 and FromString,
                // flagged as a replay, and passed to the replay handler as an already successful
                // request, so no server call is made.
                BattleDataRequest req = new BattleDataRequest(1, null);
                req.Result = Request.ResultType.Success;
                req.Battle = BattleContext.FromString(GameManager.GetBattleContext().SerializeToStringV02());
                req.Battle.isReplay = true;
                GameManager.Instance.OnGetBattleReplayRequestCompleteHandler(req);
            }
        }        
    }

	/// <summary>
	/// Checks in order: player loaded, an active quest in WorldStats, quest not finished; then
	/// feeds the current chapter its own requirements, which counts as meeting them.
	/// </summary>
	private static void ProgressQuest(string[] args)
	{
        Player player = GameManager.GetPlayerData();
        if (player == null)
            return;
            
        QuestDiary diary = player.Diary;
        Quest activeQuest = WorldStats.GetInstance().CurrentQuest;

        if (activeQuest == null)
        {
            EngineConsole.Print("No active quest");
            return;
        }

        if (diary.IsQuestFinished())
        {
            EngineConsole.Print("Already finished");
            return;
        }

        diary.MakeQuestProgress(diary.GetCurrentChapter(), diary.GetCurrentChapter().GetRequirements());
    }

    private static void SetHeroLevel(string[] args)
    {
		EditMapManager emm = GetEditMapManager();
		if (emm == null)
		{
			return;
		}

        try
        {
            // Clamps the requested level to 1..200, e.g. 0 becomes 1, 250 becomes 200 and 37 stays
            // 37. A missing level throws and prints "Syntax error".
            int expectedLvl = Mathf.Min(Mathf.Max(int.Parse(args[1]), 1), 200);
            Player playerData = GameManager.GetPlayerData();
            // A third argument selects one hero by type id; otherwise every hero the player owns
            // gets the level.
            if(args.Length >= 3)
            {
                int heroType = int.Parse(args[2]);
                Hero target = playerData.GetHero((HeroStats.Type)heroType);
                if (target != null)
                {
                    target.SetSpecificLevel(expectedLvl);
                    EngineConsole.Print("Level set for a hero");
                }
                else
                {
                    EngineConsole.Print("You don't have a hero of this type");
                }
            }
            else
            {
                foreach(Hero h in playerData.heroes)
                {
                    h.SetSpecificLevel(expectedLvl);
                }
                EngineConsole.Print("Level set for all heroes");
            }
        }
        catch
        {
            EngineConsole.Print("Syntax error");
        }
    }

    private static void ShowItemStats(string[] args)
    {
        EngineConsole.Print("This is avaliable only in Unity Editor");
    }

    /// <summary>
    /// Evaluates the polynomial read from args[1] for each integer x from start to end inclusive,
    /// defaulting to 1..100. If start is greater than end nothing is printed; non-numeric bounds
    /// are not caught here.
    /// </summary>
    private static void PrintPolynomialValues(string[] args)
    {
        if (args.Length < 2)
        {
            EngineConsole.Print("Insufficient arguments");
            return;
        }
        double[] polynomial = MathUtilities.ReadCoeffictients(args[1]);
        int startValue = args.Length < 3 ? 1 : int.Parse(args[2]);
        int endValue = args.Length < 4 ? 100 : int.Parse(args[3]);
        for (int i = startValue; i <= endValue; i++)
        {
            EngineConsole.Print("Value for x = " + i + " is " + MathUtilities.Horner(polynomial, i));
        }
    }

    /// <summary>
    /// Index defaults to 0 when no parameter is given and is passed to the edit UI manager as is.
    /// </summary>
    private static void GetPackOffer(string[] args)
    {
        int index = args.Length < 2 ? 0 : int.Parse(args[1]);
        ImportantGameObjectHolder.editUIManager.GetBonusOfferFromPack(index);
    }

    /// <summary>
    /// Item type and hero id default to 0 and the set id defaults to the current item set. The item
    /// is a Special rarity premade item for that hero of the player, and its serialized form goes
    /// to both the Unity log and the console.
    /// </summary>
    private static void GetSetItem(string[] args)
    {
        int itemType = args.Length < 2 ? 0 : int.Parse(args[1]);
        int heroID = args.Length < 3 ? 0 : int.Parse(args[2]);
        int setID = args.Length < 4 ? 
            WorldStats.GetInstance().GetCurrentItemSetID() : int.Parse(args[3]);
        Item setItem = new PremadeItem(Item.Rarity.Special, ((HeroStats.ItemType)itemType), setID, GameManager.GetPlayerData().GetHero((HeroStats.Type)heroID));

        StringBuilder itemString = new StringBuilder();
        setItem.SerializeToString(itemString);
        string output = ((HeroStats.ItemType)itemType) + " for " + ((HeroStats.Type)heroID) + " hashed = \"" + itemString.ToString() + "\" ";
        Debug.Log(output);
        EngineConsole.Print(output);
    }

    private static void UnlockExclusiveContent(string[] args)
    {
        // The console is toggled before unlocking, so the command changes the console's visibility
        // as well as unlocking content.
        EngineConsole.Toggle();
        GameManager.Instance.UnlockExclusiveBoardgameContent();
    }

    /// <summary>
    /// Needs three parameters: tavern id, template id and a serialized ArmyTemplate; parse failures
    /// here are not caught.
    /// </summary>
    private static void UpdateTemplate(string[] args)
    {
        if(args.Length<4)
        {
            EngineConsole.Print("Insufficient arguments");
            return;
        }
        int tavernID = int.Parse(args[1]);
        int templateID = int.Parse(args[2]);
        ArmyTemplate template = ArmyTemplate.FromString(args[3]);

        GameManager.GetPlayerData().UpdateTemplate(tavernID, templateID, template);
        EngineConsole.Print("Template updated");
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Accepts ids 1-6, 10-13, 16-17, 21-25, 27 and 29; e.g. 7 and 26 are rejected with a message,
    /// 24 is accepted.
    /// </summary>
    private static bool CheckIfTroopIdAllowed(int troopId)
    {
        if (troopId >= 1 && troopId <= 6 || troopId >= 10 && troopId <= 13 || troopId >= 16 && troopId <= 17 || troopId >= 21 && troopId <= 25
            || troopId == 27 || troopId == 29)
        {
            return true;
        }
        EngineConsole.Print("Troop ID unsupported");
        return false;
    }
    /// <summary>
    /// Returns null, after printing a message, when no edit map manager is registered, which
    /// callers use as their scene check.
    /// </summary>
    private static EditMapManager GetEditMapManager()
	{
		if (ImportantGameObjectHolder.editMapManager == null)
		{
			EngineConsole.Print("This command works only in edit scene");
			return null; 
		}
		return ImportantGameObjectHolder.editMapManager;
	}

    /// <summary>
    /// Prefers the edit map manager and falls back to the attack one; prints a message and returns
    /// null if neither exists.
    /// </summary>
    private static MapManager GetMapManager()
    {
        if (ImportantGameObjectHolder.editMapManager == null)
        {
            if (ImportantGameObjectHolder.attackMapManager == null)
            {
                EngineConsole.Print("This command works only in edit or attack scene");
                return null;
            }
            return ImportantGameObjectHolder.attackMapManager;
        }
        return ImportantGameObjectHolder.editMapManager;        
    }

	/// <summary>
	/// Compares the loaded scene name with "Editor" and prints a message when it does not match.
	/// </summary>
	private static bool IsEditorScene()
	{
		if (Application.loadedLevelName == "Editor")
		{
			return true;
		}
		EngineConsole.Print("This command works only in editor scene");
		return false;
	}
    
    /// <summary>
    /// Starts a battle with given player.
    /// </summary>
    /// <param name="playerToBattle">Player obj to fight.</param>
    /// <param name="difficulty">Integer value corresponding to difficulty enum.</param>
    private static void StartTestBattleWithPlayer(Player playerToBattle, int difficulty = 0)
    {
        // Stops before building a context when none of the player's troops can fight, so a battle
        // never starts empty.
        if (GameManager.GetPlayerData().GetTotalTroopsCountThatCanFight(false) == 0)
        {
            EngineConsole.Print("You can't attack with no troops");
            return;
        }

        // The context id comes from the current UTC ticks, and the battle is flagged both fake and
        // test so it is told apart from server battles.
        BattleContext battleContext = new BattleContext(System.DateTime.UtcNow.Ticks);
        battleContext.isFakeBattle = true;
        battleContext.Defender = playerToBattle;
        // Negating the defender id makes it differ in sign from the player's own id, e.g. 1234
        // becomes -1234.
        battleContext.Defender.id = -battleContext.Defender.id;
        battleContext.isTestBattle = true;
        battleContext.guildBattleDifficulty = difficulty;

        // Goes straight to the battle-request completion handler, bypassing any network request.
        GameManager.Instance.OnGetBattleRequestCompleteHandler(new BattleDataRequest(battleContext));
    }

    #endregion
}

namespace SOLNOZO.Model
{
    /// <summary>
    /// Each public method issues one network request and answers through the caller's callback. The
    /// warMembers and guildWar fields hold the results of the last response handled and are reused
    /// as the values passed back.
    /// </summary>
    public class GuildWarDataProvider : IProvideGuildWarData
    {
        private List<WarMember> warMembers;
        private List<GuildDataRequest.GuildMemberWithWarData> membersWarData;

        private GuildWar guildWar;

        public GuildWarDataProvider()
        {}

        /// <summary>
        /// On success the member list is rebuilt from the response's points. On failure it is reset
        /// to empty only when the request method is "gwmp"; otherwise it keeps whatever it held
        /// before.
        /// </summary>
        private void OnGetMemberPointsRequestCompleteHandler(GuildDataRequest req)
        {
            if (req.Result == Request.ResultType.Success)
            {
                this.warMembers = new List<WarMember>();
                foreach (GuildDataRequest.MemberPoints memberPoints in req.membersPoints)
                {
                    WarMember warMember = new WarMember()
                    {
                        attackScore = memberPoints.attackScore,
                        compassesAll = memberPoints.compassesAll,
                        compassesLeft = memberPoints.compassesLeft,
                        defenseScore = memberPoints.defenseScore,
                        finalScore = memberPoints.finalScore,
                        id = memberPoints.id,
                        username = memberPoints.username,
                    };
                    this.warMembers.Add(warMember);
                }
            }
            else if(req.Method == "gwmp")
            {
                this.warMembers = new List<WarMember>();
            }

        }
        /// <summary>
        /// Copies crowns, honor level, role and league from the guild's member with the same id
        /// onto each war member; war members not found in the guild keep those fields unchanged.
        /// </summary>
        private void AddGuildSpecificDataToWarMembers(Guild guild)
        {
            for (int i = 0; i < this.warMembers.Count; ++i)
            {
                WarMember warMember = this.warMembers[i];
                Guild.Member guildMember = guild.Members.Find(member => member.id == warMember.id);
                if (guildMember == null) continue;
                warMember.crowns = guildMember.crowns;
                warMember.honor = guildMember.honorLevel;
                warMember.guildRole = guildMember.guildRole;
                warMember.leagueType = guildMember.leagueType;
            }
        }

        /// <summary>
        /// A war id of 0 is treated as no active war even on success, leaving guildWar null. Only
        /// on a real war are the game's war data and the player's war achievements updated.
        /// </summary>
        private void OnWarDataRequestComplete(GuildDataRequest req)
        {
            if (req.Result == Request.ResultType.Success && req.GuildWarData.warId != 0)
            {
                GameManager.Instance.UpdateWarData(req.GuildWarData);
                GameManager.GetPlayerData().UpdateGuildWarAchievements(req.playerScore.Get());
                this.guildWar = req.GuildWarData;
            }
            else this.guildWar = null;
        }
        
        /// <summary>
        /// Keeps only wars whose end timestamp, in milliseconds, maps to the current season id.
        /// </summary>
        public void GetAllWarsInCurrentSeasonAsync(Guild guild, System.Action<List<GuildWar>> guildWarAction)
        {
            GameManager.Instance.GetNetworkManager().GetAllGuildWarsForGuild(guild.Id, (GuildDataRequest req) =>
                    {
                        WorldStats worldStats = WorldStats.GetInstance();
                        int seasonID = worldStats.GetCurrentSeasonID();
                        List<GuildWar> allWarsForSeason = new List<GuildWar>();
                        foreach (var war in req.AllGuildWarsForGuild)
                        {
                            if (worldStats.GetSeasonIdForTime(war.endTimeStamp.GetTotalMiliseconds()) == seasonID)
                                allWarsForSeason.Add(war);
                        }
                        guildWarAction(allWarsForSeason);
                    });
        }

        public void GetAllWarsInPreviousSeasonAsync(Guild guild, System.Action<List<GuildWar>> guildWarAction)
        {
            GameManager.Instance.GetNetworkManager().GetAllGuildWarsForGuild(guild.Id, (GuildDataRequest req) =>
            {
                WorldStats worldStats = WorldStats.GetInstance();
                // Previous season is the current id minus one, e.g. current 12 keeps wars ending
                // in season 11.
                int seasonID = worldStats.GetCurrentSeasonID() - 1;
                List<GuildWar> allWarsForSeason = new List<GuildWar>();
                foreach (var war in req.AllGuildWarsForGuild)
                {
                    if (worldStats.GetSeasonIdForTime(war.endTimeStamp.GetTotalMiliseconds()) == seasonID)
                        allWarsForSeason.Add(war);
                }
                guildWarAction(allWarsForSeason);
            });
        }

        /// <summary>
        /// Order matters: the response handler must fill warMembers before guild data is merged
        /// into it, and the callback receives the same list stored in the field.
        /// </summary>
        public void GetWarDataAsync(GuildWar guildWar, Guild guild, System.Action<List<WarMember>> warMemberAction)
        {
            GameManager.Instance.GetNetworkManager().GetGuildWarMemberPoints(guild.Id, guildWar.warId, (GuildDataRequest req) =>
            {
                this.OnGetMemberPointsRequestCompleteHandler(req);
                this.AddGuildSpecificDataToWarMembers(guild);
                warMemberAction(this.warMembers);
            });
        }

        /// <summary>
        /// The war is looked up by the guild's currentWarId; the callback gets null when the
        /// response failed or reported war id 0.
        /// </summary>
        public void GetCurrentWarAsync(Guild guild, System.Action<GuildWar> guildWarAction)
        {
            GameManager.Instance.GetNetworkManager().GetGuildWarData(guild.currentWarId, guild.Id, (GuildDataRequest req) =>
            {
                this.OnWarDataRequestComplete(req);
                guildWarAction(this.guildWar);
            });
        }
    }
}
