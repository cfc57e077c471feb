/*
 * Builds an isometric map view of a guild quest from its model: one island object per node, one
 * short path sprite per connection segment, and a grid of water tiles behind them. Init must run
 * before anything else. It grows or trims each object pool to the model's counts and lets each
 * island place itself. It then centres the islands' bounding box on the origin and lays out path
 * segments and water relative to that box. OnUpdateMapVisuals, OnUpdateMapLocks and SelectIsland
 * reuse the pools Init filled, indexing them in the same order as the model's node and connection
 * lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

internal class GuildQuestMapBehavior : MonoBehaviour {
    private SOLNOZO.Model.GuildQuest m_guildQuest;
    private SOLNOZO.Model.GuildQuestProgress m_progress;

    [SerializeField]
    private UIDraggableContentContainer m_draggableContainer;

    [SerializeField]
    private GameObject m_islandPrefab;

    [SerializeField]
    private GameObject m_connectionPrefab;

    [SerializeField]
    private GameObject m_waterPrefab;
    private UIDraggableContent m_mapView;

    private List<GuildQuestMapIslandBehavior> m_islands = new List<GuildQuestMapIslandBehavior>();
    private List<PackedSprite> m_connections = new List<PackedSprite>();
    private List<PackedSprite> m_waterTiles = new List<PackedSprite>();

    /// <summary>
    /// Half of the grid size minus one, so the middle cell lands at the origin; for example a SizeX
    /// of 5 gives 2, mapping node x 0..4 to offsets -2..2.
    /// </summary>
    private float sizeX = 1;
    private float sizeY = 1;

    private Color m_activePath = new Color(1, 0.95f, 0.8f, 1);
    private Color m_inactivePath = new Color(0.8f, 0.9f, 1, 0.5f);

    /// <summary>
    /// Midpoint of the islands' bounding box before centring; Init subtracts it from islands and
    /// path segments alike.
    /// </summary>
    private Vector3 center = Vector3.zero;

    /// <summary>
    /// Local offsets for one map unit along the model's x and y axes, scaled by tileSize. Both have
    /// the same 0.6875 vertical part with opposite signs, which gives the diamond layout; e.g. x 2,
    /// y 0 gives (-750, -515.625).
    /// </summary>
    public static Vector3 X = new Vector3(-1, -0.6875f);
    public static Vector3 Y = new Vector3(-1, 0.6875f);
    public static float tileSize = 375;

    public void Init(SOLNOZO.Model.GuildQuest guildQuest, SOLNOZO.Model.GuildQuestProgress progress, UIDraggableContent mapQuest, EZValueChangedDelegate del, EZValueChangedDelegate mapDel) {
        m_guildQuest = guildQuest;
        m_mapView = mapQuest;
        m_mapView.SetValueChangedDelegate(mapDel);
        m_progress = progress;

        List<SOLNOZO.Model.GuildQuestMap.Node> nodes = m_guildQuest.m_map.m_nodes;
        List<SOLNOZO.Model.GuildQuestMap.Connection> connections = m_guildQuest.m_map.m_connections;

        sizeX = (m_guildQuest.m_map.SizeX - 1) / 2f;
        sizeY = (m_guildQuest.m_map.SizeY - 1) / 2f;

        // The island pool is trimmed from the end or extended so that index i matches nodes[i];
        // objects left by an earlier Init are reused rather than rebuilt.
        while(m_islands.Count > nodes.Count) {
            GameObject.Destroy(m_islands[m_islands.Count-1].gameObject);
            m_islands.RemoveAt(m_islands.Count - 1);
        }

        while(m_islands.Count < nodes.Count) {
            GameObject island = GameObject.Instantiate(m_islandPrefab) as GameObject;
            island.transform.parent = transform;
            island.transform.localScale = Vector3.one;
            m_islands.Add(island.GetComponent<GuildQuestMapIslandBehavior>());
        }

        // This pool holds one sprite per segment, not per connection; the layout loop below needs
        // it to cover the sum of GetLength over all connections.
        while(m_connections.Count > guildQuest.m_map.m_connectionsLength) {
            GameObject.Destroy(m_connections[m_connections.Count - 1].gameObject);
            m_connections.RemoveAt(m_connections.Count - 1);
        }

        while(m_connections.Count < guildQuest.m_map.m_connectionsLength) {
            GameObject connection = GameObject.Instantiate(m_connectionPrefab) as GameObject;
            connection.transform.parent = transform;
            connection.transform.localScale = Vector3.one;
            PackedSprite ps = connection.GetComponent<PackedSprite>();
            m_connections.Add(ps);
            connection.transform.localScale = Vector3.one;
            ps.width = tileSize * 1.2f;
            ps.height = ps.width * 0.15f;
        }

        // The bounds start at 0, so the box always contains the origin even when every island lies
        // on one side. leftDown tracks min x, rightUp max x, rightDown min y and leftUp max y.
        float leftUp = 0;
        float rightUp = 0;
        float rightDown = 0;
        float leftDown = 0;
        
        for(int i = 0; i < nodes.Count; i++){
            // Each island computes its own position from its node coordinates inside Init, and
            // that position is read back right away.
            m_islands[i].Init(nodes[i], m_guildQuest, progress, sizeX, sizeY, del);
            Vector3 pos = m_islands[i].transform.localPosition;
            leftDown = Mathf.Min(leftDown, pos.x);
            rightUp = Mathf.Max(rightUp, pos.x);
            rightDown = Mathf.Min(rightDown, pos.y);
            leftUp = Mathf.Max(leftUp, pos.y);
        }

        // Each extent gets one extra tileSize, which is half a tile of margin past the outer
        // islands; x from -750 to 750 gives 1875.
        float mapSizeX = (rightUp - leftDown + tileSize);
        float mapSizeY = (leftUp - rightDown + tileSize);
        center = new Vector3((rightUp + leftDown) * 0.5f, (leftUp + rightDown) * 0.5f);

        // After this shift the box centre sits at the origin, which is where the water grid below
        // is centred.
        for(int i = 0; i < nodes.Count; i++) {
            m_islands[i].transform.localPosition -= center;
        }

        int conId = 0;
        for(int i = 0; i < connections.Count; i++) {
            // Even direction values lay segments along X and odd values along Y.
            bool xAxis = ((int)connections[i].GetConnectionDirection()) % 2 == 0;
            int length = connections[i].GetLength();
            Vector2 startPos = connections[i].GetStartPosition();

            for(int j = 0; j < length; j++) {
                m_connections[conId].Color = connections[i].IsPassable(progress) ? m_activePath : m_inactivePath;
                // Segment j sits j+0.5 cells from the start along its axis, midway between two
                // cells; startPos.x 1, sizeX 2, j 0 gives -0.5 along X. A z of 0.01 puts it
                // between the islands at 0 and the water at 0.02, and centre is subtracted to
                // match the shifted islands.
                m_connections[conId].transform.localPosition = ((xAxis
                    ? (X * (startPos.x - sizeX + j + 0.5f) + Y * (startPos.y - sizeY))
                    : (Y * (startPos.y - sizeY + j + 0.5f) + X * (startPos.x - sizeX)))) * tileSize + Vector3.forward * 0.01f - center;
                m_connections[conId].transform.localRotation = Quaternion.AngleAxis(!xAxis ? -34.5f : 34.5f, Vector3.forward);
                conId++;
            }
        }

        // Water covers the map plus one viewport in each direction, with 5 extra tiles in x and 1
        // in y.
        int extraBlockX = 5;
        int blockX = Mathf.CeilToInt((mapSizeX + m_mapView.viewableArea.x) / tileSize + extraBlockX);
        int blockY = Mathf.CeilToInt((mapSizeY + m_mapView.viewableArea.y) / tileSize + 1);

        while(m_waterTiles.Count > blockX * blockY) {
            GameObject.Destroy(m_waterTiles[m_waterTiles.Count - 1].gameObject);
            m_waterTiles.RemoveAt(m_waterTiles.Count - 1);
        }

        while(m_waterTiles.Count < blockX * blockY) {
            GameObject waterTile = GameObject.Instantiate(m_waterPrefab) as GameObject;
            waterTile.transform.parent = transform;
            waterTile.transform.localScale = Vector3.one;
            PackedSprite ps = waterTile.GetComponent<PackedSprite>();
            m_waterTiles.Add(ps);
            waterTile.transform.localScale = Vector3.one;
            ps.width = tileSize;
            ps.height = tileSize;
        }

        int curTile = 0;
        // Each loop runs exactly blockX (or blockY) times, starting at -n/2+0.5, and the x range
        // is shifted right by 1.25 tiles; blockX 10 gives -3.25 to 5.75. curTile ends at
        // blockX*blockY, the pool size.
        for(float i = -(float)blockX / 2 + 0.5f + extraBlockX * 0.25f; i < blockX / 2f + extraBlockX * 0.25f; i++) {
            for(float j = -(float)blockY / 2 + 0.5f; j < blockY / 2f ; j++) {
                m_waterTiles[curTile++].transform.localPosition = new Vector3(i * tileSize, j * tileSize, 0.02f);
            }
        }

        // The content size and locks are updated first, then the view scrolls to the first
        // entry-point island; with no entry point no scroll is issued.
        UpdateSize(mapSizeX, mapSizeY);
        OnUpdateMapLocks(progress);

        for(int i = 0; i < nodes.Count; i++) {
            if(nodes[i].m_type == SOLNOZO.Model.GuildQuestMap.Node.VillageType.entryPoint) {
                m_mapView.ScrollToPos(m_islands[i].transform.localPosition);
                break;
            }
        }

        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_mapView);
        m_mapView.Zoom(1.0f);
    }

    /// <summary>
    /// Scrolling depends on the current state. Selecting an unselected island scrolls to it; with
    /// chronicles the target moves right by a quarter of the viewable width, divided by the current
    /// zoom. Deselecting a selected island with chronicles scrolls plainly, and any other deselect
    /// passes true to ScrollToPos. Selecting an already selected island only calls Select.
    /// </summary>
    public void SelectIsland(int id, bool select, bool chronicles = false) {
        if(select && !m_islands[id].m_isSelected) {
            if(chronicles) {
                m_mapView.ScrollToPos(m_islands[id].transform.localPosition + Vector3.right * m_mapView.viewableArea.x * 0.25f / m_mapView.currentZoom);
            } else {
                m_mapView.ScrollToPos(m_islands[id].transform.localPosition);
            }

        } else if(!select && m_islands[id].m_isSelected && chronicles != false) {
            m_mapView.ScrollToPos(m_islands[id].transform.localPosition);
        } else if(!select) {
            m_mapView.ScrollToPos(m_islands[id].transform.localPosition, true);
        }

        m_islands[id].Select(select);
    }

    /// <summary>
    /// The parameters hide the sizeX/sizeY fields and carry the box size from Init. The container
    /// gets that size, then the view refreshes its content size and camera in that order.
    /// </summary>
    private void UpdateSize(float sizeX, float sizeY) {
        float z = (m_guildQuest.m_map.SizeX + m_guildQuest.m_map.SizeY) * tileSize;

        m_draggableContainer.SetSize(sizeX, sizeY);
        m_mapView.UpdateContentSize();
        m_mapView.UpdateCamera();
    }

    /// <summary>
    /// Recolours the same segments by walking connections in Init's order. It needs a prior Init on
    /// the same map so that conId lines up.
    /// </summary>
    public void OnUpdateMapVisuals(SOLNOZO.Model.GuildQuestProgress progress) {
        for(int i = 0; i < m_islands.Count; i++) {
            m_islands[i].UpdateVisual(m_guildQuest, progress);
        }

        List<SOLNOZO.Model.GuildQuestMap.Connection> connections = m_guildQuest.m_map.m_connections;

        int conId = 0;
        for(int i = 0; i < connections.Count; i++) {
            int length = connections[i].GetLength();

            for(int j = 0; j < length; j++) {
                m_connections[conId++].Color = connections[i].IsPassable(progress) ? m_activePath : m_inactivePath;
            }
        }
    }

    public void OnUpdateMapLocks(SOLNOZO.Model.GuildQuestProgress progress) {
        for(int i = 0; i < m_islands.Count; i++) {
            m_islands[i].OnLocksUpdate(progress);
        }
    }
}
