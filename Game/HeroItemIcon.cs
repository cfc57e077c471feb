/*
 * Builds an Item's icon under this object. showItem picks a prefab name from the item's type and
 * rarity and instantiates it as a child. RefreshVisuals then offsets the instance and sets colour,
 * frame and visibility on its Part1 to Part4 children. When the resource manager returns a
 * placeholder, the object is registered with it instead of being configured. Colorize, Gray and
 * Darken retint the built instance, so showItem must have run first.
 */
using System;
using SOLNOZO.Model;
using static SOLNOZO.Model.HeroStats;
using UnityEngine;

public class HeroItemIcon : MonoBehaviour
{
	public GameObject instance;

	/// <summary>
	/// Holds six names per item type, in type order, and showItem indexes it as rarity + (number of
	/// Rarity names) × type index.
	/// </summary>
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

	/// <summary>
	/// Rows are level tiers (below 50, 50–74, 75–99, 100 and up) and columns are Part1 to Part4.
	/// For items below Legendary a 1 keeps a part visible and any other value hides it.
	/// </summary>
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

	/// <summary>
	/// Shield rows hold entries for three parts only.
	/// </summary>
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
		// Every existing child is cleared first, so a repeated call replaces the icon instead of
		// stacking a second one.
		this.item = item;
		this.destroyVisual();
		bool isPlaceholder = false;
		GameObject prefab = null;
		int itemTypeIndex = (int)item.Type;
		// For example, with six Rarity names, a type index of 2 and a rarity value of 3 give 3 + 6
		// × 2 = 15, which is "Pendant Legendary".
		string prefabName = this.itemPrefabs[(int)(item.ItemRarity + Enum.GetNames(typeof(Item.Rarity)).Length * itemTypeIndex)];
		GameManager.Instance.resourceManager.GetItemPrefab(prefabName, ref prefab, ref isPlaceholder);
		this.instance = (UnityEngine.Object.Instantiate(prefab) as GameObject);
		this.instance.transform.parent = base.transform;
		this.instance.transform.localPosition = new Vector3(0f, 0f, 0f);
		this.instance.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
		this.instance.name = prefabName;
		if (isPlaceholder)
		{
			// Placeholder instances show the frame that matches the type index, and the part setup
			// is skipped.
			GameManager.Instance.resourceManager.RegisterItemToUpdate(base.gameObject, prefabName);
			(this.instance.GetComponent(typeof(PackedSprite)) as PackedSprite).SetFrame(0, itemTypeIndex);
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
		// Picks the table by type, and any type not matched falls through to the wand table.
		short[][] partVisibility = (item.Type != ItemType.Belt) ? ((item.Type != ItemType.Hammer) ? ((item.Type != ItemType.Pendant) ? ((item.Type != ItemType.FenrirWeapon) ? ((item.Type != ItemType.Shield) ? ((item.Type != ItemType.Rod) ? HIDE_PARTS_WANDS : HIDE_PARTS_RODS) : HIDE_PARTS_SHIELDS) : HIDE_PARTS_FENRIR) : HIDE_PARTS_PENDANTS) : HIDE_PARTS_Hammers) : HIDE_PARTS_BELTS;
		if (item.Type == ItemType.Belt && item.ItemRarity != Item.Rarity.Legendary && item.ItemRarity != Item.Rarity.Special && item.ItemRarity != Item.Rarity.BonusSpecial)
		{
			// Level tier: below 50 gives 0, 50–74 gives 1, 75–99 gives 2, and 100 or more gives 3.
			int levelTier = (item.Level >= 50) ? ((item.Level >= 75) ? ((item.Level >= 100) ? 3 : 2) : 1) : 0;
			// Belts below Legendary move down 28 unless their tier shows part 4, or shows part 2
			// on a Rare belt. For example, level 60 uses row {1,1,1,0}, so a Rare belt stays put
			// and other rarities drop.
			if (partVisibility[levelTier][3] != 1 && (partVisibility[levelTier][1] != 1 || item.ItemRarity != Item.Rarity.Rare))
			{
				this.instance.transform.localPosition += new Vector3(0f, -28f, 0f);
			}
		}
		// These offsets add to the zero position set in showItem, so a second call on the same
		// instance shifts it again.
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
		// For special sets the code walks Part1, Part2 and onward until a name is missing, and
		// SpecialSetID sets each part's frame and, where it fits, its colour.
		if (item.ItemRarity == Item.Rarity.Special || item.ItemRarity == Item.Rarity.BonusSpecial)
		{
			int partIndex = 0;
			GameObject part = this.instance.transform.Find("Part" + (partIndex + 1)).gameObject;
			while (part != null)
			{
				part.layer = base.gameObject.layer;
				part.GetComponent<CraftingTest>().IsSpecial = true;
				// ColorID changes only when SpecialSetID fits inside the part's colour list, while
				// Frame is set regardless.
				if (part.GetComponent<CraftingTest>().Colors.Length > item.SpecialSetID)
				{
					part.GetComponent<CraftingTest>().ColorID = item.SpecialSetID;
				}
				part.GetComponent<CraftingTest>().Frame = item.SpecialSetID;
				if (this.instance.transform.Find("Part" + (++partIndex + 1)) != null)
				{
					part = this.instance.transform.Find("Part" + (partIndex + 1)).gameObject;
				}
				else
				{
					part = null;
				}
			}
		}
		else
		{
			// Other rarities handle up to four parts and stop at the first missing PartN. Each
			// part takes its colour and id from the matching entry in item.Parts.
			for (int i = 0; i < 4; i++)
			{
				Transform partTransform = this.instance.transform.Find("Part" + (i + 1));
				if (partTransform == null)
				{
					break;
				}
				GameObject part = partTransform.gameObject;
				part.layer = base.gameObject.layer;
				part.GetComponent<CraftingTest>().ColorID = item.Parts[i].color;
				// The id wraps by the frame count of the first animation, so id 7 with 3 frames
				// shows frame 1. With no frames the raw id is used.
				if (part.GetComponent<PackedSprite>().animations[0].GetFrameCount() != 0)
				{
					part.GetComponent<CraftingTest>().Frame = item.Parts[i].id % part.GetComponent<PackedSprite>().animations[0].GetFrameCount();
				}
				else
				{
					part.GetComponent<CraftingTest>().Frame = item.Parts[i].id;
				}
				// Level-based hiding applies only below Legendary, and higher rarities show every
				// part they find.
				if (item.ItemRarity < Item.Rarity.Legendary)
				{
					int levelTier = (item.Level >= 50) ? ((item.Level >= 75) ? ((item.Level >= 100) ? 3 : 2) : 1) : 0;
					if (partVisibility[levelTier][i] != 1)
					{
						part.GetComponent<PackedSprite>().Hide(true);
						continue;
					}
				}
				part.GetComponent<PackedSprite>().Hide(false);
			}
		}
	}

	/// <summary>
	/// Tints each direct child of the instance, preferring CraftingTest over PackedSprite when both
	/// exist. Deeper descendants are left unchanged.
	/// </summary>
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
		// Values outside 0 to 1 leave the colours as they are.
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
		// Only brightness is range-checked, and alpha is passed on as given.
		this.Darken(this.instance.transform, brightness, alpha);
	}

	/// <summary>
	/// Recurses through all descendants. Those that carry both PackedSprite and CraftingTest get
	/// their palette colour scaled by brightness, using white when ColorID is past the end of
	/// Colors, together with the given alpha.
	/// </summary>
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
