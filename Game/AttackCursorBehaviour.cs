/*
 * Moves a cursor with the mouse during an attack, showing the troop or hero being placed. It tints
 * the cursor green, red or blue depending on the map cell under it. SetCurrentTroop,
 * SetCurrentHero and SetCrosshair choose a Mode through SetMode. Show(mode) picks the visible
 * sprites, and Update repositions and recolours them each frame. Two flags gate display: hidden,
 * set by Hide and Show, and forceHide, set by ForceHide. Both must be clear for anything to show
 * or update.
 */
using System;
using SOLNOZO.Model;
using UnityEngine;

public class AttackCursorBehaviour : MonoBehaviour
{
    // Cursor Sprites
    public PackedSprite dropZoneSprite;
    public PackedSprite arrowSprite;
    public PackedSprite icon;
    public PackedSprite heroIcon;
    public SpriteText left;
    public PackedSprite crosshairSprite;

    public Color greenColor;
    public Color redColor;
    public Color blueColor = Color.blue;

    // Panels
    UIPanel dropZonePanel;
    
    /// <summary>
    /// Per-cell maps read from the battle context at Start; a true attackZone cell tints a drop
    /// red.
    /// </summary>
    private bool[, ] attackZone;
    private Building[,] fullmapCache;
    private Mode activeMode;
    private Transform cachedTransform;
    private bool forceHide;
    private bool hidden;
    /// <summary>
    /// The count left of the selected troop. -1 marks a hero selection, and 0 hides the cursor
    /// outside crosshair mode.
    /// </summary>
    private int quantity;
    private Hero spawnedHero;
    private SpecialAttackBehaviour activeSpecialAttack;
    /// <summary>
    /// Show compares this with 50; at 50 or more the crosshair stays hidden.
    /// </summary>
    private int heroRetargetingCounter;


    void Start()
    {
        dropZonePanel = dropZoneSprite.GetComponent<UIPanel>();

        attackZone = GameManager.GetBattleContext().GetAttackZoneMap();
        fullmapCache = GameManager.GetBattleContext().Defender.GetFullMapCache();

        cachedTransform = transform;
        // The cursor stays suppressed until ForceHide(false) is called.
        forceHide = true;
        hidden = false;
        HideSprites();
    }


    void Update()
    {
        if (ShouldEnterUpdateCall())
        {
            // Moves the icons under the mouse
            Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            point.z = -0.01f;
            cachedTransform.position = point;

            Point mapPos = WorldStats.ScreenToMap(transform.localPosition);
            // Off-map cells are rejected before any array lookup, so the indexing below stays
            // within MAP_WIDTH by MAP_HEIGHT.
            if (mapPos.X < 0 || mapPos.Y < 0 || mapPos.X >= WorldStats.MAP_WIDTH || mapPos.Y >= WorldStats.MAP_HEIGHT)
            {
                MakeRed();
            }
            else if (activeMode == Mode.DropZone)
            {
                // A drop is refused on attack-zone cells and on trees.
                if (attackZone[mapPos.X, mapPos.Y] || (fullmapCache[mapPos.X, mapPos.Y] != null && fullmapCache[mapPos.X, mapPos.Y].IsTree()))
                {
                    MakeRed();
                }
                else
                {
                    MakeGreen();
                }

                if (dropZonePanel != null && !dropZonePanel.IsTransitioning)
                    dropZonePanel.BringIn();
            }
            else if (activeMode == Mode.SpecialTargetWallBreaker)
            {
                Building currBuilding = fullmapCache[mapPos.X, mapPos.Y];
                if (currBuilding != null && currBuilding.IsAlive() && currBuilding.IsWall())
                {
                    MakeGreen();
                }
                else
                {
                    MakeRed();
                }
            }
            else
            {
                Building currBuilding = fullmapCache[mapPos.X, mapPos.Y];
                // Crosshair and DropZoneWithCrosshair land here. An empty, dead, trap or grave
                // cell is a ground target shown blue. It turns red instead while a spawned hero's
                // special attack forces classic targeting.
                if (currBuilding == null || !currBuilding.IsAlive() || currBuilding.IsTrap() || currBuilding.IsGrave())
                {
                    if (spawnedHero != null && activeSpecialAttack != null && activeSpecialAttack.ForceClassicTargeting())
                    {
                        MakeRed();
                    }
                    else
                    {
                        MakeBlue();
                    }
                }
                else if (currBuilding.IsWall() || !currBuilding.isActive || !currBuilding.IsAttackable())
                {
                    MakeRed();
                }
                else
                {
                    MakeGreen();
                }
            }
        }
    }


    private bool ShouldEnterUpdateCall()
    {
        return this != null &&
            transform != null &&
            cachedTransform != null &&
            GameManager.GetBattleContext() != null &&
            !GameManager.GetBattleContext().isBattleFinished() &&
            (!hidden && !forceHide);
    }


    public void SetCurrentTroop(int selectedTroopTypeToRelease, int quantity)
    {
        this.quantity = quantity;
        // Frames are zero-based while troop types start at 1, so type 3 uses frame 2.
        icon.SetFrame(0, selectedTroopTypeToRelease - 1);
        left.Text = "x" + quantity;
        // Special-targeting types take precedence. Type 10 uses the wall-breaker mode only when
        // the attacker has wallBreakerSpecialTarget set.
        if (TroopStats.IsTypeWithSpecialTargeting(selectedTroopTypeToRelease))
        {
            SetMode(Mode.DropZoneWithCrosshair);
        }
        else if (selectedTroopTypeToRelease == 10 && GameManager.GetBattleContext().Attacker.wallBreakerSpecialTarget)
        {
            SetMode(Mode.SpecialTargetWallBreaker);
        }
        else
        {
            SetMode(Mode.DropZone);
        }
    }
    
    public void SetCurrentHero(HeroStats.Type selectedHeroTypeToRelease)
    {
        // -1 tells Show to display the hero icon instead of the troop icon, and it keeps the
        // zero-quantity check from hiding the cursor.
        quantity = -1;
        heroIcon.SetFrame(0, (int)selectedHeroTypeToRelease);
        left.Text = String.Empty;
        SetMode(Mode.DropZone);
    }


    public void SetCrosshair(Hero hero, SpecialAttackBehaviour specialAttack, int heroRetargetingCounter)
    {
        spawnedHero = hero;
        activeSpecialAttack = specialAttack;
        this.heroRetargetingCounter = heroRetargetingCounter;
        SetMode(Mode.Crosshair);
    }


    private void SetMode(Mode newMode)
    {
        // While hidden, only the mode is recorded and Show() applies it later. Sprites are cleared
        // on a mode change so the previous mode's sprites do not linger.
        if (!hidden)
        {
            if (activeMode != newMode)
            {
                HideSprites();
            }
            Show(newMode);
        }
        activeMode = newMode;
    }


    public enum Mode
    {
        DropZone, Crosshair, DropZoneWithCrosshair, SpecialTargetWallBreaker
    }


    public void Hide()
    {
        hidden = true;
        HideSprites();
    }


    public void Show()
    {
        hidden = false;
        Show(activeMode);
    }


    private void HideSprites()
    {
        dropZoneSprite.Hide(true);
        arrowSprite.Hide(true);
        icon.Hide(true);
        heroIcon.Hide(true);
        left.Hide(true);
        crosshairSprite.Hide(true);
    }


    private void Show(Mode mode)
    {
        if (!forceHide)
        {
            if (mode == Mode.Crosshair)
            {
                Hero hero = spawnedHero;
                // Crosshair mode needs spawnedHero from SetCrosshair. A dead hero or a counter of
                // 50 or more hides every sprite.
                if (hero.IsAlive() && heroRetargetingCounter < 50)
                {
                    crosshairSprite.Hide(false);
                    // Update runs at once so the newly shown sprites are placed and tinted this
                    // frame rather than the next.
                    Update();
                }
                else
                {
                    HideSprites();
                }
            }
            else if (quantity == 0)
            {
                HideSprites();
            }
            else
            {
                // DropZone shows the drop-zone sprite, and the other drop modes show the crosshair
                // in its place. The arrow, icon and count show in both cases.
                if (mode == Mode.DropZone)
                {
                    dropZoneSprite.Hide(false);
                }
                else
                {
                    crosshairSprite.Hide(false);
                }
                arrowSprite.Hide(false);
                if (quantity != -1)
                {
                    icon.Hide(false);
                    heroIcon.Hide(true);
                }
                else
                {
                    heroIcon.Hide(false);
                    icon.Hide(true);
                }
                left.Hide(false);
                Update();
            }
        }
    }


    public void ForceHide(bool force)
    {
        forceHide = force;
        if (force)
        {
            HideSprites();
        }
        else if (!hidden)
        {
            Show(activeMode);
        }
    }


    public void MakeRed()
    {
        // The drop zone and arrow get half alpha while the crosshair is opaque. Each call modifies
        // the public colour field itself.
        redColor.a = 0.5f;
        dropZoneSprite.SetColor(redColor);
        arrowSprite.SetColor(redColor);

        redColor.a = 1.0f;
        crosshairSprite.SetColor(redColor);
    }


    public void MakeGreen()
    {
        greenColor.a = 0.5f;
        dropZoneSprite.SetColor(greenColor);
        arrowSprite.SetColor(greenColor);

        greenColor.a = 1.0f;
        crosshairSprite.SetColor(greenColor);
    }


    public void MakeBlue()
    {
        blueColor.a = 0.5f;
        dropZoneSprite.SetColor(blueColor);
        arrowSprite.SetColor(blueColor);

        blueColor.a = 1.0f;
        crosshairSprite.SetColor(blueColor);
    }


    public void StopCharge()
    {
        // Holds frame 0 to stop the charge animation; StartCharge plays animation 0.
        dropZoneSprite.SetFrame(0, 0);
    }


    public void StartCharge()
    {
        dropZoneSprite.PlayAnim(0);
    }


    public void HideCrosshair(int heroRetargetingCounter)
    {
        // The counter is stored even outside crosshair mode, so a later Show in crosshair mode
        // checks it.
        this.heroRetargetingCounter = heroRetargetingCounter;
        if (activeMode == Mode.Crosshair)
        {
            HideSprites();
        }
    }
}
