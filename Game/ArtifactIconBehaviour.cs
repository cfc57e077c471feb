/*
 * Sets up the child sprites of one artifact icon. New or null artifacts hide everything, and
 * special artifacts show one frame of m_specialSprites chosen by special ID. All others activate
 * the m_nonSpecial object whose index equals the artifact type and then set its effect frame and
 * its parts. Static tables are keyed by type, rarity and part number, so their sizes must match
 * the icon hierarchy.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;


public class ArtifactIconBehaviour : MonoBehaviour
{
    // -------------------------------------------
    // Serialized properties 
    // -------------------------------------------
    [SerializeField]
    private PackedSprite m_specialSprites;

    [SerializeField]
    private GameObject[] m_nonSpecial;


    // -------------------------------------------
    // Private properties 
    // -------------------------------------------

    // the order of the indexes is defined by the map editor
    private static short[][] SHOW_PARTS_STATUES = new short[][]
    {
        new short[] { 1, 1, 1, 1, 1 }, // red color
        new short[] { 1, 1, 1, 1, 1 }, // blue color
        new short[] { 1, 1, 1, 1, 1 }  // pink color
    };

    /// <summary>
    /// Rows are indexed by rarity and columns by part number minus one; 1 shows a part and 0 hides
    /// it. Each row needs an entry for every child under Parts. Example: a rarity-0 chest hides
    /// Part3 and Part4.
    /// </summary>
    private static short[][] SHOW_PARTS_CHESTS = new short[][]
    {
        new short[] { 1, 1, 0, 0, 1, 1 }, // red color
        new short[] { 1, 1, 1, 0, 1, 1 }, // blue color
        new short[] { 1, 1, 1, 1, 1, 1 }  // pink color
    };

    private static short[][] SHOW_PARTS_BOOKS = new short[][]
    {
        new short[] { 1, 1, 1, 0, 1, 1 }, // red color
        new short[] { 1, 1, 1, 1, 1, 1 }, // blue color
        new short[] { 1, 1, 1, 1, 1, 1 }  // pink color
    };

    private static short[][] SHOW_PARTS_BANNERS = new short[][]
    {
        new short[] { 1, 1, 1, 0, 1, 1, 1 }, // red color
        new short[] { 1, 1, 1, 1, 1, 1, 1 }, // blue color
        new short[] { 1, 1, 1, 1, 1, 1, 1 }  // pink color
    };

    // mapping: effect ID -> Icon opponent ID
    private static readonly Dictionary<int, int> PRODUCTION_EFFECT_INDEX = new Dictionary<int, int>()
    {
        { (int)BuildingStats.BuildingProductionType.Gold, 0 },
        { (int)BuildingStats.BuildingProductionType.Beer, 1 },
        { (int)BuildingStats.BuildingProductionType.Nectar, 2 }
    };
    private static readonly Dictionary<int, int> ACCELERATION_EFFECT_INDEX = new Dictionary<int, int>()
    {
        { (int)AccelerationArtifact.AccType.Build, 0 },
        { (int)AccelerationArtifact.AccType.Upgrade, 1 },
        { (int)AccelerationArtifact.AccType.HeroXP, 2 }
    };

    private static readonly Dictionary<int, int> BATTLE_EFFECT_INDEX = new Dictionary<int, int>()
    {
        {(int)TroopEffectType.ArtifactAttackSpeed, 0},
        {(int)TroopEffectType.ArtifactReduction, 1},
        {(int)TroopEffectType.ArtifactDamage, 2},
        {(int)TroopEffectType.ArtifactWalkSpeed, 3}
    };

    // mapping: artifact type -> number of sprite frames per effect
    private static readonly short[] EFFECT_STAGES = new short[]
    {
        3,
        3,
        3,
        3
    };

    // -------------------------------------------
    // Public methods 
    // -------------------------------------------

    public void AdaptSprites(Artifact artifact)
    {
        if (artifact == null || artifact.IsNew())
        {
            this.m_specialSprites.gameObject.SetActive(false);
            for (byte i = 0; i < this.m_nonSpecial.Length; i++)
            {
                this.m_nonSpecial[i].SetActive(false);
            }
            return;
        }

        if (artifact.IsSpecial())
        {
            this.m_specialSprites.gameObject.SetActive(true);
            this.m_specialSprites.SetFrame(0, artifact.GetSpecialID());
            for (byte i = 0; i < this.m_nonSpecial.Length; i++)
            {
                this.m_nonSpecial[i].SetActive(false);
            }

            return;
        }

        ShowNonSpecial(artifact.GetArtifactType());
        AdaptNonSpecial(artifact);
    }

    // -------------------
    // Private methods
    // -------------------
    private void ShowNonSpecial(Artifact.Type type)
    {
        this.m_specialSprites.gameObject.SetActive(false);
        for (int i = 0; i < this.m_nonSpecial.Length; i++)
        {
            // Only the object at the type's index stays active, so m_nonSpecial must be ordered by
            // Artifact.Type values.
            this.m_nonSpecial[i].SetActive(i == (int)type);
        }
    }

    private void AdaptNonSpecial(Artifact artifact)
    {
        // Any type other than Production, Loot and Acceleration uses the banner parts and the
        // battle effect map.
        short[][] shownParts =
            artifact.GetArtifactType() == Artifact.Type.Production ? SHOW_PARTS_STATUES :
                artifact.GetArtifactType() == Artifact.Type.Loot ? SHOW_PARTS_CHESTS :
                    artifact.GetArtifactType() == Artifact.Type.Acceleration ? SHOW_PARTS_BOOKS :
                        SHOW_PARTS_BANNERS;

        Dictionary<int, int> effectTypes =
            artifact.GetArtifactType() == Artifact.Type.Production ? PRODUCTION_EFFECT_INDEX :
                artifact.GetArtifactType() == Artifact.Type.Loot ? PRODUCTION_EFFECT_INDEX :
                    artifact.GetArtifactType() == Artifact.Type.Acceleration ? ACCELERATION_EFFECT_INDEX :
                        BATTLE_EFFECT_INDEX;


        int type = (int)artifact.GetArtifactType();
        int rarity = (int) artifact.GetRarity();

        PackedSprite effect = this.m_nonSpecial[type].transform.FindChild("Effect").GetComponent<PackedSprite>();
        int k = effectTypes[artifact.GetFirstEffectType()];
        int eStage = artifact.GetEffectStage(EFFECT_STAGES[type]);
        // Effect frames are grouped per effect, with EFFECT_STAGES frames each. Example: k 2, 3
        // stages and stage 1 give frame 7.
        int effectFrame = k * EFFECT_STAGES[type] + eStage;
        effect.SetFrame(0, effectFrame);

        Transform partsHolder = this.m_nonSpecial[type].transform.FindChild("Parts");
        var tempCount = partsHolder.childCount;
        // Expects children named Part1 to PartN, where N is the number of children under Parts.
        for (int part = 1; part <= tempCount; part++)
        {
            GameObject tempPart = partsHolder.FindChild("Part" + part).gameObject;
            if (shownParts[rarity][part - 1] == 1)
            {
                tempPart.SetActive(true);
                ArtifactPainter painter = tempPart.GetComponent<ArtifactPainter>();
                PackedSprite sprite = tempPart.GetComponent<PackedSprite>();
                // GetVisual gets the part number and the option count for this rarity: the colour
                // list size for ColorID, then the animation frame count for Frame.
                painter.ColorID = artifact.GetVisual(part, painter.Colors[rarity].list.Count);
                painter.Rarity = rarity;
                painter.Frame = artifact.GetVisual(part, sprite.animations[rarity].GetFrameCount());
            }
            else
            {
                tempPart.SetActive(false);
            }
        }
    }

    public void HideEffectSprites()
    {
        // Hides the Effect child of every non-special type object, not only the active one.
        for (int i = 0; i < this.m_nonSpecial.Length; i++)
        {
            this.m_nonSpecial[i].transform.FindChild("Effect").gameObject.SetActive(false);
        }
    }
}
