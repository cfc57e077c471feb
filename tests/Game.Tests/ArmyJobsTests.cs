using System.Collections.Generic;
using System.IO;
using System.Linq;
using GamePlayer;
using SOLNOZO.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Area C (army): the tavern's training, as a player reaches it in the village, against the game-server stand-in.</summary>
	public class ArmyJobsTests : GameRun
	{
		/// <summary>The village's army camp is tapped on the map and its train button shows the training popup.</summary>
		internal static Building ShowTraining()
		{
			BuildingEditBehaviour camp = Object.FindObjectsOfType<BuildingEditBehaviour>().First(b => b.GetBuildingData().GetType() == (int)Building.BUILDING_TYPE.ARMY_CAMP);
			Vector3 screen = Camera.main.WorldToScreenPoint(camp.transform.position);
			GameStart.Perform("click " + (int)screen.x + " " + (int)screen.y);
			Assert.True(Run(() => GameObject.Find("TrainButtonPrefab(Clone)") != null, 5), "no train button on the army camp");
			GameStart.Perform("tap TrainButtonPrefab(Clone)");
			Assert.True(Run(() => Object.FindObjectOfType<TrainingPopupBehaviour>().isVisible, 5), "no training popup");
			return camp.GetBuildingData();
		}

		/// <summary>Warriors queued, and trained, in the tavern: the troops a player has, counting the queue.</summary>
		static int Warriors(Player player)
		{
			Dictionary<int, int> stored = player.GetTroopsCountPerType();
			int queued = player.GetTaverns().Sum(t => t.GetTrainingQueue().Where(q => q[0].Get() == 1).Sum(q => q[1].Get()));
			return (stored.ContainsKey(1) ? stored[1] : 0) + queued;
		}

		/// <summary>
		/// Two taps on the warrior in the army camp's training popup queue two warriors for their
		/// beer; the queue's list shows them. The autosave stores them (queued or trained) on the
		/// server, and the next login gets them back.
		/// </summary>
		[Fact]
		public void TroopsTrainedInTheArmyCampComeBackAtTheNextLogin()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player player = EnterVillage(server);
				int beer = player.GetBeer(), warriors = Warriors(player);
				Building camp = ShowTraining();
				GameStart.Perform("tap TrainUnit0");
				GameStart.Perform("tap TrainUnit0");
				Assert.True(Run(() => Warriors(GameManager.GetPlayerData()) == warriors + 2, 5), "no warrior queued");
				int cost = player.GetTroopUpgrade(1).GetTrainingCost();
				Assert.Equal(beer - 2 * cost, GameManager.GetPlayerData().GetBeer());
				UIScrollList queue = GameObject.Find("Training Panel/MainTrainingPage/m_queuedList").GetComponent<UIScrollList>();
				Assert.Equal(1, queue.Count);
				Assert.Equal("x2", queue.GetItem(0).gameObject.GetComponent<QueuedTroopItemBehaviour>().TroopCountLabel.Text);

				Assert.True(Run(() => Warriors(Player.FromStringV01(server.Village(player.id), false)) == warriors + 2, 60), "the training was not saved");
				GameManager.RestartGame();
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE && Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "the village was not built again");
				Assert.Equal(warriors + 2, Warriors(GameManager.GetPlayerData()));
				Assert.Equal(beer - 2 * cost, GameManager.GetPlayerData().GetBeer());
			}
		}

		/// <summary>
		/// The training popup's gem button trains the whole queue at once: the troops join the
		/// boats, the gems go, and the server (acc) keeps both.
		/// </summary>
		[Fact]
		public void QueueTrainedAtOnceForGems()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player player = EnterVillage(server);
				int gems = player.GetHardCurrency(), stored = player.GetTotalStoredTroopsSpaceUsage();
				Building camp = ShowTraining();
				for (int i = 0; i < 5; i++)
					GameStart.Perform("tap TrainUnit0");
				Assert.True(Run(() => camp.GetTrainingQueueSpaceUsage() == 5, 5), "no warriors queued");
				int price = WorldStats.GetPriceForAccelerationInSeconds(camp.GetTotalTrainingTimeLeftInSeconds());
				Assert.True(price > 0);
				GameStart.Perform("tap m_buyButton");
				Assert.True(Run(() => camp.GetTrainingQueueSpaceUsage() == 0, 5), "the queue was not trained");
				Assert.Equal(stored + 5, GameManager.GetPlayerData().GetTotalStoredTroopsSpaceUsage());
				Assert.Equal(gems - price, GameManager.GetPlayerData().GetHardCurrency());
				Assert.True(Run(() => Player.FromStringV01(server.Village(player.id), false).GetTotalStoredTroopsSpaceUsage() == stored + 5, 10), "the trained troops were not stored");
				Assert.Equal(gems - price, Player.FromStringV01(server.Village(player.id), false).GetHardCurrency());
			}
		}

		/// <summary>A tavern's queue holds its capacity: a troop more is refused with the notification, for no beer.</summary>
		[Fact]
		public void FullQueueRefusesATroopMore()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				EnterVillage(server);
				Building camp = ShowTraining();
				for (int i = 0; i < camp.GetCapacity(); i++)
					GameStart.Perform("tap TrainUnit0");
				Assert.True(Run(() => camp.GetTrainingQueueSpaceUsage() == camp.GetCapacity(), 5), "the queue was not filled");
				int beer = GameManager.GetPlayerData().GetBeer();
				GameStart.Perform("tap TrainUnit0");
				Assert.True(Run(() => GameObject.Find("Notification").GetComponent<SpriteText>().Text.Contains("{notification_queuefull}"), 5), "no notification");
				Assert.Equal(camp.GetCapacity(), camp.GetTrainingQueueSpaceUsage());
				Assert.Equal(beer, GameManager.GetPlayerData().GetBeer());
			}
		}

		/// <summary>
		/// In a tavern of level 6 the training popup's templates page buys the first template for
		/// gems (buy, shop 60), which applied empty queues nothing, and names it; its page takes two warriors and is saved; back on the first page the
		/// template's button queues them for their beer. The server keeps the template and the gems
		/// paid, and the next login gets the template back.
		/// </summary>
		[Fact]
		public void ArmyTemplateBoughtFilledAndAppliedComesBackAtTheNextLogin()
		{
			using (var server = new GameServer.Server(FreePort(), Path.Combine(m_dir, "server"), Resources.Root))
			{
				Player stored = Player.FromStringV01(server.Village(EnterVillage(server).id), false);
				stored.GetTavern(0).level = new SOLNOZO.Helpers.IntProtected(6);
				server.Store.WriteText("players", stored.id, stored.SerializeToStringV01());
				GameManager.RestartGame();
				Assert.True(Run(() => Application.loadedLevel == GameManager.EDIT_SCENE && GameManager.GetPlayerData()?.GetTavern(0).GetLevel() == 6
					&& Object.FindObjectsOfType<BuildingEditBehaviour>().Length > 0, 60), "the village was not built again");
				Player player = GameManager.GetPlayerData();
				int gems = player.GetHardCurrency(), beer = player.GetBeer();
				Building camp = ShowTraining();
				int price = WorldStats.GetInstance().GetPriceForArmyTemplate(player.ArmyTemplates[camp.ID], false);

				GameStart.Perform("tap TemplatesButton");
				const string row = "Training Panel/TemplatesTrainingPage/m_selectableList/m_templatePrefab(Clone)/";
				Assert.True(Run(() => GameObject.Find(row + "m_unlockButton") != null, 5), "no templates page");
				GameStart.Perform("tap " + row + "m_unlockButton");
				GameStart.Perform("tap m_buySingle");
				Assert.True(Run(() => player.ArmyTemplates[camp.ID].Count == 1 && GameObject.Find(row + "m_detailsButton") != null, 10), "no template bought");
				Assert.Equal(gems - price, player.GetHardCurrency());
				// an empty template applied on the first page queues nothing and says so
				GameStart.Perform("tap Training Panel/CloseButton");
				GameStart.Perform("tap Training Panel/MainTrainingPage/TemplateButton0/m_button");
				Assert.True(Run(() => GameObject.Find("Notification").GetComponent<SpriteText>().Text.Contains("{notification_templateempty}"), 5), "no notification");
				Assert.Equal(0, camp.GetTrainingQueueSpaceUsage());
				GameStart.Perform("tap TemplatesButton");
				// the template's name button asks for its name: the default one is deleted and a new one typed
				GameStart.Perform("tap " + row + "m_nameButton");
				Assert.True(Run(() => GameObject.Find("Training Panel/TemplateNamePanel/m_textField")?.GetComponent<UITextField>().Text == player.ArmyTemplates[camp.ID][0].Name, 5), "no name window");
				GameStart.Perform("tap Training Panel/TemplateNamePanel/m_textField");
				Assert.True(GameStart.Perform(new string('\b', player.ArmyTemplates[camp.ID][0].Name.Length) + "Raiders"));
				Assert.True(Run(() => player.ArmyTemplates[camp.ID][0].Name == "Raiders" && GameObject.Find(row + "m_detailsButton") != null, 5), "the template was not named");
				GameStart.Perform("tap " + row + "m_detailsButton");
				Assert.True(Run(() => GameObject.Find("Training Panel/TemplateEditTrainingPage") != null, 5), "no template page");
				GameStart.Perform("tap TrainUnit0");
				GameStart.Perform("tap TrainUnit0");
				GameStart.Perform("tap SaveButton");
				Assert.True(Run(() => GameObject.Find(row + "m_detailsButton") != null, 5), "the template was not saved");
				Assert.Equal(2, player.ArmyTemplates[camp.ID][0].GetSize());
				GameStart.Perform("tap Training Panel/CloseButton");
				GameStart.Perform("tap Training Panel/MainTrainingPage/TemplateButton0/m_button");
				Assert.True(Run(() => camp.GetTrainingQueueSpaceUsage() == 2, 5), "the template was not applied");
				Assert.Equal(beer - 2 * player.GetTroopUpgrade(1).GetTrainingCost(), player.GetBeer());

				Assert.True(Run(() => Player.FromStringV01(server.Village(player.id), false).ArmyTemplates[camp.ID][0].GetSize() == 2, 60), "the template was not saved on the server");
				Assert.Equal(gems - price, Player.FromStringV01(server.Village(player.id), false).GetHardCurrency());
				GameManager.RestartGame();
				WaitForRestartIntoVillage();
				Assert.Equal(2, GameManager.GetPlayerData().ArmyTemplates[camp.ID][0].GetSize());
				Assert.Equal("Raiders", GameManager.GetPlayerData().ArmyTemplates[camp.ID][0].Name);
			}
		}
	}
}
