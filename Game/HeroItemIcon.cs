using System;
using SOLNOZO.Model;
using static SOLNOZO.Model.HeroStats;
using UnityEngine;

public class HeroItemIcon : MonoBehaviour
{
	public GameObject instance;

	[NonSerialized]
	public string[] itemPrefabs = new string[]
	{
		"Belt Low",
		"Belt Mid",
		"Belt Rare",
		"Belt Legendary",
		"Belt Set",
		"Belt Set",
		"Hammer Low 1",
		"Hammer Mid",
		"Hammer Rare",
		"Hammer Legendary",
		"Hammer Set",
		"Hammer Set",
		"Pendant Low",
		"Pendant Mid",
		"Pendant Rare",
		"Pendant Legendary",
		"Pendant Set",
		"Pendant Extra Set",
		"Axe Low",
		"Sword Mid",
		"Axe Rare",
		"Scythe Legendary",
		"Scythe Set",
		"Scythe Set",
		"Shields Low",
		"Shields Mid",
		"Shields Rare",
		"Shields Legendary",
		"Shields Set",
		"Shields Set",
		"Rods Low",
		"Rods Mid",
		"Rods Rare",
		"Rods Legendary",
		"Rods Set",
		"Rods Set",
		"Rods Low",
		"Rods Mid",
		"Rods Rare",
		"Rods Legendary",
		"Rods Set",
		"Rods Set"
	};

	private Item item;

	private short[][] HIDE_PARTS_BELTS = new short[][]
	{
		new short[]
		{
			1,
			0,
			1,
			0
		},
		new short[]
		{
			1,
			1,
			1,
			0
		},
		new short[]
		{
			1,
			0,
			1,
			1
		},
		new short[]
		{
			1,
			1,
			1,
			1
		}
	};

	private short[][] HIDE_PARTS_Hammers = new short[][]
	{
		new short[]
		{
			1,
			1,
			0,
			1
		},
		new short[]
		{
			1,
			1,
			0,
			1
		},
		new short[]
		{
			1,
			1,
			1,
			0
		},
		new short[]
		{
			1,
			1,
			1,
			1
		}
	};

	private short[][] HIDE_PARTS_PENDANTS = new short[][]
	{
		new short[]
		{
			1,
			0,
			1,
			1
		},
		new short[]
		{
			1,
			0,
			1,
			1
		},
		new short[]
		{
			1,
			0,
			1,
			1
		},
		new short[]
		{
			1,
			1,
			1,
			1
		}
	};

	private short[][] HIDE_PARTS_FENRIR = new short[][]
	{
		new short[]
		{
			1,
			1,
			1,
			0
		},
		new short[]
		{
			1,
			1,
			1,
			0
		},
		new short[]
		{
			1,
			1,
			1,
			0
		},
		new short[]
		{
			1,
			1,
			1,
			1
		}
	};

	private short[][] HIDE_PARTS_SHIELDS = new short[][]
	{
		new short[]
		{
			0,
			1,
			1
		},
		new short[]
		{
			0,
			1,
			1
		},
		new short[]
		{
			0,
			1,
			1
		},
		new short[]
		{
			1,
			1,
			1
		}
	};

	private short[][] HIDE_PARTS_RODS = new short[][]
	{
		new short[]
		{
			0,
			1,
			1,
			0
		},
		new short[]
		{
			1,
			1,
			1,
			0
		},
		new short[]
		{
			0,
			1,
			1,
			1
		},
		new short[]
		{
			1,
			1,
			1,
			1
		}
	};

	private short[][] HIDE_PARTS_WANDS = new short[][]
	{
		new short[]
		{
			0,
			1,
			1,
			0
		},
		new short[]
		{
			1,
			1,
			1,
			0
		},
		new short[]
		{
			0,
			1,
			1,
			1
		},
		new short[]
		{
			1,
			1,
			1,
			1
		}
	};

	private bool isGray;

	public bool IsGray
	{
		get
		{
			return this.isGray;
		}
	}

	public void showItem(Item item)
	{
		this.item = item;
		this.destroyVisual();
		bool flag = false;
		GameObject original = null;
		int num = (int)item.Type;
		string text = this.itemPrefabs[(int)(item.ItemRarity + Enum.GetNames(typeof(Item.Rarity)).Length * num)];
		GameManager.Instance.resourceManager.GetItemPrefab(text, ref original, ref flag);
		this.instance = (UnityEngine.Object.Instantiate(original) as GameObject);
		this.instance.transform.parent = base.transform;
		this.instance.transform.localPosition = new Vector3(0f, 0f, 0f);
		this.instance.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
		this.instance.name = text;
		if (flag)
		{
			GameManager.Instance.resourceManager.RegisterItemToUpdate(base.gameObject, text);
			(this.instance.GetComponent(typeof(PackedSprite)) as PackedSprite).SetFrame(0, num);
		}
		else
		{
			this.RefreshVisuals();
		}
	}

	public void destroyVisual()
	{
		if (base.transform.childCount > 0)
		{
			for (int i = base.transform.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(base.transform.GetChild(i).gameObject);
			}
		}
	}

	public void RefreshVisuals()
	{
		short[][] array = (item.Type != ItemType.Belt) ? ((item.Type != ItemType.Hammer) ? ((item.Type != ItemType.Pendant) ? ((item.Type != ItemType.FenrirWeapon) ? ((item.Type != ItemType.Shield) ? ((item.Type != ItemType.Rod) ? HIDE_PARTS_WANDS : HIDE_PARTS_RODS) : HIDE_PARTS_SHIELDS) : HIDE_PARTS_FENRIR) : HIDE_PARTS_PENDANTS) : HIDE_PARTS_Hammers) : HIDE_PARTS_BELTS;
		if (item.Type == ItemType.Belt && item.ItemRarity != Item.Rarity.Legendary && item.ItemRarity != Item.Rarity.Special && item.ItemRarity != Item.Rarity.BonusSpecial)
		{
			int num = (item.Level >= 50) ? ((item.Level >= 75) ? ((item.Level >= 100) ? 3 : 2) : 1) : 0;
			if (array[num][3] != 1 && (array[num][1] != 1 || item.ItemRarity != Item.Rarity.Rare))
			{
				this.instance.transform.localPosition += new Vector3(0f, -28f, 0f);
			}
		}
		if (item.Type == ItemType.Hammer || item.Type == ItemType.FenrirWeapon)
		{
			if (item.ItemRarity == Item.Rarity.Legendary)
			{
				this.instance.transform.localPosition += new Vector3(12f, -12f, 0f);
			}
			else
			{
				this.instance.transform.localPosition += new Vector3(17f, -12f, 0f);
			}
		}
		if (item.Type == ItemType.Shield)
		{
			this.instance.transform.localPosition += new Vector3(0f, -12f, 0f);
		}
		if (item.Type == ItemType.Rod || item.Type == ItemType.Wand)
		{
			this.instance.transform.localPosition += new Vector3(0f, -6f, 0f);
		}
		if (item.ItemRarity == Item.Rarity.Special || item.ItemRarity == Item.Rarity.BonusSpecial)
		{
			int num2 = 0;
			GameObject gameObject = this.instance.transform.Find("Part" + (num2 + 1)).gameObject;
			while (gameObject != null)
			{
				gameObject.layer = base.gameObject.layer;
				gameObject.GetComponent<CraftingTest>().IsSpecial = true;
				if (gameObject.GetComponent<CraftingTest>().Colors.Length > item.SpecialSetID)
				{
					gameObject.GetComponent<CraftingTest>().ColorID = (int)item.SpecialSetID;
				}
				gameObject.GetComponent<CraftingTest>().Frame = (int)item.SpecialSetID;
				if (this.instance.transform.Find("Part" + (++num2 + 1)) != null)
				{
					gameObject = this.instance.transform.Find("Part" + (num2 + 1)).gameObject;
				}
				else
				{
					gameObject = null;
				}
			}
		}
		else
		{
			for (int i = 0; i < 4; i++)
			{
				Transform transform = this.instance.transform.Find("Part" + (i + 1));
				if (transform == null)
				{
					break;
				}
				GameObject gameObject2 = transform.gameObject;
				gameObject2.layer = base.gameObject.layer;
				gameObject2.GetComponent<CraftingTest>().ColorID = (int)item.Parts[i].color;
				if ((gameObject2.GetComponent<PackedSprite>() as PackedSprite).animations[0].GetFrameCount() != 0)
				{
					gameObject2.GetComponent<CraftingTest>().Frame = (int)item.Parts[i].id % (gameObject2.GetComponent<PackedSprite>() as PackedSprite).animations[0].GetFrameCount();
				}
				else
				{
					gameObject2.GetComponent<CraftingTest>().Frame = (int)item.Parts[i].id;
				}
				if (item.ItemRarity < Item.Rarity.Legendary)
				{
					int num3 = (item.Level >= 50) ? ((item.Level >= 75) ? ((item.Level >= 100) ? 3 : 2) : 1) : 0;
					if (array[num3][i] != 1)
					{
						(gameObject2.GetComponent<PackedSprite>() as PackedSprite).Hide(true);
						continue;
					}
				}
				(gameObject2.GetComponent<PackedSprite>() as PackedSprite).Hide(false);
			}
		}
	}

	public void Colorize(Color c)
	{
		for (int i = 0; i < this.instance.transform.childCount; i++)
		{
			Transform child = this.instance.transform.GetChild(i);
			if (child.GetComponent<CraftingTest>() != null)
			{
				child.GetComponent<CraftingTest>().SetColor(c);
			}
			else if (child.GetComponent<PackedSprite>() != null)
			{
				child.GetComponent<PackedSprite>().SetColor(c);
			}
		}
	}

	public void Gray(float brightness)
	{
		if (brightness < 0f || brightness > 1f)
		{
			return;
		}
		this.Colorize(new Color(brightness, brightness, brightness));
	}

	public void Gray(float brightness, float alpha)
	{
		if (alpha < 0f || alpha > 1f || brightness < 0f || brightness > 1f)
		{
			return;
		}
		this.Colorize(new Color(brightness, brightness, brightness, alpha));
	}

	public void Darken(float brightness, float alpha)
	{
		if (brightness < 0f || brightness > 1f)
		{
			return;
		}
		this.Darken(this.instance.transform, brightness, alpha);
	}

	private void Darken(Transform itemToDarken, float brightness, float alpha)
	{
		for (int i = 0; i < itemToDarken.childCount; i++)
		{
			Transform child = itemToDarken.GetChild(i);
			if (child.GetComponent<PackedSprite>() != null && child.GetComponent<CraftingTest>() != null)
			{
				Color color;
				if (child.GetComponent<CraftingTest>().Colors.Length > child.GetComponent<CraftingTest>().ColorID)
				{
					color = child.GetComponent<CraftingTest>().Colors[child.GetComponent<CraftingTest>().ColorID];
				}
				else
				{
					color = Color.white;
				}
				child.GetComponent<CraftingTest>().SetColor(new Color(brightness * color.r, brightness * color.g, brightness * color.b, alpha));
			}
			this.Darken(child, brightness, alpha);
		}
	}
}
