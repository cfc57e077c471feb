/*
 * Draws one map node. Init places the object from the node's grid coordinates, wires its button
 * and sizes the boost range. UpdateVisual then switches child objects on or off from the node
 * type, the node's alive state and the quest progress. Select and OnLocksUpdate each change one
 * aspect only. The owning map calls Init first, because the other methods read m_node.
 */
using UnityEngine;

public class GuildQuestMapIslandBehavior : MonoBehaviour {
    [SerializeField]
    private UIButton m_button;

    [SerializeField]
    private PackedSprite m_range;

    private SOLNOZO.Model.GuildQuestMap.Node m_node;

    [SerializeField]
    private GameObject m_shine;

    [SerializeField]
    private GameObject m_village;

    [SerializeField]
    private GameObject m_boost;

    [SerializeField]
    private GameObject m_stronghold;

    [SerializeField]
    private GameObject m_island;

    [SerializeField]
    private GameObject m_strongholdIsland;

    [SerializeField]
    private GameObject m_destroyed;

    [SerializeField]
    private GameObject m_boostOrb;

    [SerializeField]
    private PackedSprite m_flag;

    [SerializeField]
    private GameObject[] m_stars;

    [SerializeField]
    private GameObject m_lock;

    [SerializeField]
    private GameObject m_entry;

    public bool m_isSelected = false;

    public void Init(SOLNOZO.Model.GuildQuestMap.Node node, SOLNOZO.Model.GuildQuest quest, SOLNOZO.Model.GuildQuestProgress progress, float sizeX, float sizeY, EZValueChangedDelegate del) {
        m_node = node;  

        // Uses the same formula the map uses for path segments, but without the centre offset; the
        // map subtracts that afterwards.
        transform.localPosition = ((GuildQuestMapBehavior.X * (node.m_x - sizeX)
            + GuildQuestMapBehavior.Y * (node.m_y - sizeY))) * GuildQuestMapBehavior.tileSize;

        m_entry.SetActive(node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.entryPoint);

        // Entry points get no button: the delegate is cleared and the object hidden. Other nodes
        // carry their node id as button data, so one shared delegate can tell islands apart.
        if(node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.entryPoint) {
            m_button.SetValueChangedDelegate(null);
            m_button.gameObject.SetActive(false);
        } else {
            m_button.SetValueChangedDelegate(del);
            m_button.Data = node.m_id;
        }

        if(m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.boost) {
            // The range grows linearly with m_boostRange, and its height uses 11/16, the same
            // ratio as the 0.6875 vertical part of the map axes. Only boost nodes are resized; the
            // rest keep the prefab size.
            m_range.width = GuildQuestMapBehavior.tileSize * m_node.m_boostRange * 2.8284f;
            m_range.height = GuildQuestMapBehavior.tileSize * (11f / 16) * m_node.m_boostRange * 2.8284f;
        }

        UpdateVisual(quest, progress);
    }

    public void UpdateVisual(SOLNOZO.Model.GuildQuest quest, SOLNOZO.Model.GuildQuestProgress progress) {
        // Stays null when progress is null or has no entry for this node id, and the checks below
        // treat null as no progress.
        SOLNOZO.Model.GuildQuestProgress.MapProgress mapProgress = null;

        if(progress != null && progress.m_mapsProgresses.ContainsKey(m_node.m_id)) {
            mapProgress = progress.m_mapsProgresses[m_node.m_id];
        }
        
        // Entry points are hidden again here so that repeated updates keep the state Init set.
        m_button.gameObject.SetActive(!(m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.entryPoint));
        m_range.gameObject.SetActive(m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.boost && m_node.IsAlive(progress));
        
        bool isAlive = m_node.IsAlive(progress);

        m_island.SetActive(!(m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.stronghold));
        m_strongholdIsland.SetActive(m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.stronghold);

        m_boost.SetActive(isAlive && m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.boost);
        m_village.SetActive(isAlive && (m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.boost
            || m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.standard));
        m_stronghold.SetActive(isAlive && m_node.m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.stronghold);
        m_destroyed.SetActive(!isAlive);

        m_boostOrb.SetActive(quest.m_map.IsNodeInRangeOfBoost(m_node, progress));

        // The flag shows for an attackable node, or for a destroyed node that is not an entry
        // point.
        m_flag.gameObject.SetActive(m_node.CanAttack(progress) || (!isAlive && m_node.m_type != SOLNOZO.Model.GuildQuestMap.Node.VillageType.entryPoint));
        // Frame 0 means no progress or 0 percentage; otherwise the frame is 1 while alive and 2
        // once destroyed.
        m_flag.SetFrame(0, mapProgress!=null && mapProgress.m_percentage != 0 ? !isAlive ? 2 : 1 : 0);

        // Shows the first stars up to the star count, so 2 stars show the first two; m_stars needs
        // at least three entries.
        for(int i =0; i < 3; i++) {
            m_stars[i].SetActive(mapProgress != null && i < mapProgress.m_stars);
        }

        // Turns the shine off without changing m_isSelected.
        m_shine.SetActive(false);
    }

    public void Select(bool selected) {
        m_isSelected = selected;
        m_shine.SetActive(selected);
        // The button's control is disabled while the island is selected.
        m_button.controlIsEnabled = !selected;        
    }

    public void OnLocksUpdate(SOLNOZO.Model.GuildQuestProgress progress) {
        m_lock.SetActive(progress != null && progress.IsMapLocked(m_node.m_id));
    }
}
