/*
 * Builds and keeps up to date a flat, centred rectangle mesh on the XY plane and attaches it to
 * this object's MeshFilter and MeshRenderer. The mesh is either one quad or two halves (left and
 * right), and each half has its own submesh and material. Optional strips of tiled water are added
 * past the left and right edges. Every property setter rebuilds the mesh or reapplies materials at
 * once, so changes show up right away. Awake must run before any material can be applied, because
 * only CreateRendererComponents obtains the renderer.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake runs in the editor as well as in play mode, so the mesh and renderer components are built
/// while the scene is being edited.
/// </summary>
[ExecuteInEditMode]
public class Terrain : MonoBehaviour
{
    /// <summary>
    /// The setter applies materials before rebuilding the mesh. ApplyMaterial gives the renderer
    /// one or two materials, and CreateOrUpdateMesh gives the mesh the matching one or two
    /// submeshes.
    /// </summary>
    public bool UseTwoParts
    {
        get
        {
            return this.m_useTwoParts;
        }
        set
        {
            this.m_useTwoParts = value;
            this.ApplyMaterial();
            this.CreateOrUpdateMesh();
        }
    }

    /// <summary>
    /// Material setters only reassign renderer materials and leave the mesh alone. The first
    /// material always draws submesh 0, which is the whole quad or the left half plus any left
    /// water.
    /// </summary>
    public Material MaterialFirstPart
    {
        get
        {
            return this.m_materialFirstPart;
        }
        set
        {
            this.m_materialFirstPart = value;
            this.ApplyMaterial();
        }
    }

    /// <summary>
    /// Used only while UseTwoParts is true, and then it draws submesh 1: the right half plus any
    /// right water.
    /// </summary>
    public Material MaterialSecondPart
    {
        get
        {
            return this.m_materialSecondPart;
        }
        set
        {
            this.m_materialSecondPart = value;
            this.ApplyMaterial();
        }
    }

    /// <summary>
    /// Full width and height of the ground rectangle. The rectangle is centred on the local origin,
    /// so a size of (10, 5) spans x from -5 to 5 and y from -2.5 to 2.5.
    /// </summary>
    public Vector2 Size
    {
        get
        {
            return this.m_size;
        }
        set
        {
            this.m_size = value;
            this.CreateOrUpdateMesh();
        }
    }

    /// <summary>
    /// World width of the water strip added left of the ground. Zero or less adds no water.
    /// </summary>
    public float LeftWaterExtend
    {
        get
        {
            return this.m_leftWaterExtend;
        }
        set
        {
            this.m_leftWaterExtend = value;
            this.CreateOrUpdateMesh();
        }
    }

    public float RightWaterExtend
    {
        get
        {
            return this.m_rightWaterExtend;
        }
        set
        {
            this.m_rightWaterExtend = value;
            this.CreateOrUpdateMesh();
        }
    }

    /// <summary>
    /// Fraction of the texture width that each water tile samples. It also scales a tile's world
    /// width, which AddWaterExtend derives from it.
    /// </summary>
    public float WaterTileSize
    {
        get
        {
            return this.m_waterTileSize;
        }
        set
        {
            this.m_waterTileSize = value;
            this.CreateOrUpdateMesh();
        }
    }

    /// <summary>
    /// The mesh must exist first, because CreateRendererComponents hands m_mesh to the MeshFilter.
    /// m_mesh is not serialized, so every Awake starts from a new mesh.
    /// </summary>
    private void Awake()
    {
        this.CreateOrUpdateMesh();
        this.CreateRendererComponents();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Returns early until Awake has found or added the renderer. Setters called earlier therefore
    /// only store the value. Array order matches submesh index.
    /// </summary>
    private void ApplyMaterial()
    {
        if (this.m_meshRenderer == null)
        {
            return;
        }
        if (this.m_useTwoParts)
        {
            this.m_meshRenderer.sharedMaterials = new Material[]
            {
                this.m_materialFirstPart,
                this.m_materialSecondPart
            };
        }
        else
        {
            this.m_meshRenderer.sharedMaterials = new Material[]
            {
                this.m_materialFirstPart
            };
        }
    }

    /// <summary>
    /// Fills the lists with vertices, UVs and triangle indices for the ground and water, then
    /// writes them to the mesh. The mesh object is created once and reused on later rebuilds.
    /// </summary>
    private void CreateOrUpdateMesh()
    {
        if (this.m_mesh == null)
        {
            this.m_mesh = new Mesh();
            this.m_mesh.name = "TerrainMesh";
        }
        // Half extents. Corners are placed at plus or minus these values.
        Vector2 halfSize = this.m_size * 0.5f;
        List<Vector3> positions = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> firstPartIndices = new List<int>();
        // Clearing first means old triangle lists never refer past a new vertex array that may be
        // shorter.
        this.m_mesh.Clear();
        this.m_mesh.subMeshCount = ((!this.m_useTwoParts) ? 1 : 2);
        if (this.m_useTwoParts)
        {
            List<int> secondPartIndices = new List<int>();
            int leftHalfStart = positions.Count;
            // Vertex order is top-left, top-right, bottom-left, bottom-right. The indices (0,1,2)
            // and (2,1,3) make two triangles. Each half gets the full 0 to 1 UV range, so each
            // material covers one half exactly.
            positions.Add(new Vector3(-halfSize.x, halfSize.y, 0f));
            positions.Add(new Vector3(0f, halfSize.y, 0f));
            positions.Add(new Vector3(-halfSize.x, -halfSize.y, 0f));
            positions.Add(new Vector3(0f, -halfSize.y, 0f));
            uvs.Add(new Vector3(0f, 1f));
            uvs.Add(new Vector3(1f, 1f));
            uvs.Add(new Vector3(0f, 0f));
            uvs.Add(new Vector3(1f, 0f));
            firstPartIndices.Add(leftHalfStart);
            firstPartIndices.Add(leftHalfStart + 1);
            firstPartIndices.Add(leftHalfStart + 2);
            firstPartIndices.Add(leftHalfStart + 2);
            firstPartIndices.Add(leftHalfStart + 1);
            firstPartIndices.Add(leftHalfStart + 3);
            // Left water goes into the first submesh's index list, so it is drawn with the first
            // material.
            if (this.m_leftWaterExtend > 0f)
            {
                this.AddWaterExtend(true, this.m_leftWaterExtend, positions, uvs, firstPartIndices);
            }
            // Taken after the left water vertices, so the right half's indices point at its own
            // four vertices.
            int rightHalfStart = positions.Count;
            positions.Add(new Vector3(0f, halfSize.y, 0f));
            positions.Add(new Vector3(halfSize.x, halfSize.y, 0f));
            positions.Add(new Vector3(0f, -halfSize.y, 0f));
            positions.Add(new Vector3(halfSize.x, -halfSize.y, 0f));
            uvs.Add(new Vector3(0f, 1f));
            uvs.Add(new Vector3(1f, 1f));
            uvs.Add(new Vector3(0f, 0f));
            uvs.Add(new Vector3(1f, 0f));
            secondPartIndices.Add(rightHalfStart);
            secondPartIndices.Add(rightHalfStart + 1);
            secondPartIndices.Add(rightHalfStart + 2);
            secondPartIndices.Add(rightHalfStart + 2);
            secondPartIndices.Add(rightHalfStart + 1);
            secondPartIndices.Add(rightHalfStart + 3);
            if (this.m_rightWaterExtend > 0f)
            {
                this.AddWaterExtend(false, this.m_rightWaterExtend, positions, uvs, secondPartIndices);
            }
            // Every vertex, water included, gets opaque white.
            Color32[] colors = new Color32[positions.Count];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = new Color32(255, 255, 255, 255);
            }
            this.m_mesh.vertices = positions.ToArray();
            this.m_mesh.uv = uvs.ToArray();
            this.m_mesh.colors32 = colors;
            // Submesh 0 holds the left half and left water; submesh 1 holds the right half and
            // right water.
            this.m_mesh.SetTriangles(firstPartIndices.ToArray(), 0);
            this.m_mesh.SetTriangles(secondPartIndices.ToArray(), 1);
            this.m_mesh.RecalculateNormals();
            this.m_mesh.RecalculateBounds();
        }
        else
        {
            // A single quad spans the full width with one 0 to 1 UV range. Water on both sides
            // shares its only submesh.
            positions.Add(new Vector3(-halfSize.x, halfSize.y, 0f));
            positions.Add(new Vector3(halfSize.x, halfSize.y, 0f));
            positions.Add(new Vector3(-halfSize.x, -halfSize.y, 0f));
            positions.Add(new Vector3(halfSize.x, -halfSize.y, 0f));
            uvs.Add(new Vector3(0f, 1f));
            uvs.Add(new Vector3(1f, 1f));
            uvs.Add(new Vector3(0f, 0f));
            uvs.Add(new Vector3(1f, 0f));
            firstPartIndices.Add(0);
            firstPartIndices.Add(1);
            firstPartIndices.Add(2);
            firstPartIndices.Add(2);
            firstPartIndices.Add(1);
            firstPartIndices.Add(3);
            if (this.m_leftWaterExtend > 0f)
            {
                this.AddWaterExtend(true, this.m_leftWaterExtend, positions, uvs, firstPartIndices);
            }
            if (this.m_rightWaterExtend > 0f)
            {
                this.AddWaterExtend(false, this.m_rightWaterExtend, positions, uvs, firstPartIndices);
            }
            Color32[] colors = new Color32[positions.Count];
            for (int j = 0; j < colors.Length; j++)
            {
                colors[j] = new Color32(255, 255, 255, 255);
            }
            this.m_mesh.vertices = positions.ToArray();
            this.m_mesh.uv = uvs.ToArray();
            this.m_mesh.colors32 = colors;
            this.m_mesh.triangles = firstPartIndices.ToArray();
            this.m_mesh.RecalculateNormals();
            this.m_mesh.RecalculateBounds();
        }
    }

    /// <summary>
    /// Appends quads of water beyond one edge of the ground until their total width reaches
    /// extendSize. The quads go into the given lists and the submesh owning indices. The last quad
    /// is trimmed so the strip ends exactly at extendSize.
    /// </summary>
    private void AddWaterExtend(bool isLeft, float extendSize, List<Vector3> positions, List<Vector2> uvs, List<int> indices)
    {
        Vector2 halfSize = this.m_size * 0.5f;
        // World width of one full tile. Example: size.x 10 and tile size 0.1 give 1 unit, or 0.5
        // in two-part mode. There each half spans only 5 units for its 0 to 1 UV range, so a tile
        // still covers 0.1 of its texture.
        float tileWidth = this.m_waterTileSize * this.m_size.x;
        if (this.m_useTwoParts)
        {
            tileWidth *= 0.5f;
        }
        if (tileWidth <= 0f)
        {
            return;
        }
        float coveredWidth = 0f;
        int tileIndex = 0;
        // The loop advances by tileWidth each pass, so it ends only when tileWidth is positive. It emits at
        // least one tile whenever it runs.
        do
        {
            coveredWidth += tileWidth;
            int firstVertex = positions.Count;
            float overshoot = 0f;
            // overshoot is how far this tile would overshoot extendSize. tileUvWidth is the UV width left
            // after trimming that overshoot.
            if (coveredWidth > extendSize)
            {
                overshoot = coveredWidth - extendSize;
            }
            // Example with tileWidth 1, tile 0.1 and extendSize 2.5: the third pass has coveredWidth 3 and overshoot
            // 0.5, so tileUvWidth is 0.1 - 0.1 * 0.5 / 1 = 0.05. That tile spans x from -7.5 to -7 (with
            // halfSize.x 5), and the loop then stops.
            float tileUvWidth = this.m_waterTileSize - this.m_waterTileSize * overshoot / tileWidth;
            if (isLeft)
            {
                // Vertices 0 and 2 are the outer edge, pulled in by the overshoot. Vertices 1 and
                // 3 are the inner edge, one tile width from the previous tile.
                positions.Add(new Vector3(-halfSize.x - coveredWidth + overshoot, halfSize.y, 0f));
                positions.Add(new Vector3(-halfSize.x - coveredWidth + tileWidth, halfSize.y, 0f));
                positions.Add(new Vector3(-halfSize.x - coveredWidth + overshoot, -halfSize.y, 0f));
                positions.Add(new Vector3(-halfSize.x - coveredWidth + tileWidth, -halfSize.y, 0f));
                // Even tiles mirror the texture's left edge: inner u is 0, where the ground's edge
                // is, and outer u is tileUvWidth. Odd tiles run from about 0 back up to the tile size.
                // Neighbouring tiles therefore meet at equal u values and show no seam.
                if (tileIndex % 2 == 0)
                {
                    uvs.Add(new Vector3(tileUvWidth, 1f));
                    uvs.Add(new Vector3(0f, 1f));
                    uvs.Add(new Vector3(tileUvWidth, 0f));
                    uvs.Add(new Vector3(0f, 0f));
                }
                else
                {
                    uvs.Add(new Vector3(this.m_waterTileSize - tileUvWidth, 1f));
                    uvs.Add(new Vector3(this.m_waterTileSize, 1f));
                    uvs.Add(new Vector3(this.m_waterTileSize - tileUvWidth, 0f));
                    uvs.Add(new Vector3(this.m_waterTileSize, 0f));
                }
            }
            else
            {
                // On the right, vertices 0 and 2 are the inner edge and vertices 1 and 3 are the
                // outer, trimmed edge. UVs mirror about u = 1 in the same alternating pattern.
                positions.Add(new Vector3(halfSize.x + coveredWidth - tileWidth, halfSize.y, 0f));
                positions.Add(new Vector3(halfSize.x + coveredWidth - overshoot, halfSize.y, 0f));
                positions.Add(new Vector3(halfSize.x + coveredWidth - tileWidth, -halfSize.y, 0f));
                positions.Add(new Vector3(halfSize.x + coveredWidth - overshoot, -halfSize.y, 0f));
                if (tileIndex % 2 == 0)
                {
                    uvs.Add(new Vector3(1f, 1f));
                    uvs.Add(new Vector3(1f - tileUvWidth, 1f));
                    uvs.Add(new Vector3(1f, 0f));
                    uvs.Add(new Vector3(1f - tileUvWidth, 0f));
                }
                else
                {
                    uvs.Add(new Vector3(1f - this.m_waterTileSize, 1f));
                    uvs.Add(new Vector3(1f - this.m_waterTileSize + tileUvWidth, 1f));
                    uvs.Add(new Vector3(1f - this.m_waterTileSize, 0f));
                    uvs.Add(new Vector3(1f - this.m_waterTileSize + tileUvWidth, 0f));
                }
            }
            // Uses the same two-triangle pattern as the ground quads, offset to this tile's first
            // vertex.
            indices.Add(firstVertex);
            indices.Add(firstVertex + 1);
            indices.Add(firstVertex + 2);
            indices.Add(firstVertex + 2);
            indices.Add(firstVertex + 1);
            indices.Add(firstVertex + 3);
            tileIndex++;
        }
        while (coveredWidth < extendSize);
    }

    /// <summary>
    /// Reuses an existing MeshFilter or MeshRenderer and adds one only if it is missing. This keeps
    /// repeated Awake calls in the editor from stacking components.
    /// </summary>
    private void CreateRendererComponents()
    {
        MeshFilter meshFilter = base.gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = base.gameObject.AddComponent<MeshFilter>();
        }
        meshFilter.sharedMesh = this.m_mesh;
        this.m_meshRenderer = base.gameObject.GetComponent<MeshRenderer>();
        if (this.m_meshRenderer == null)
        {
            this.m_meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
        }
        // Shadows are switched off on this renderer, both cast and received.
        this.m_meshRenderer.castShadows = false;
        this.m_meshRenderer.receiveShadows = false;
        this.ApplyMaterial();
    }

    private Mesh m_mesh;

    private MeshRenderer m_meshRenderer;

    [SerializeField]
    private bool m_useTwoParts;

    [SerializeField]
    private Material m_materialFirstPart;

    [SerializeField]
    private Material m_materialSecondPart;

    /// <summary>
    /// Default ground is 10 by 5 units.
    /// </summary>
    [SerializeField]
    private Vector2 m_size = new Vector2(10f, 5f);

    [SerializeField]
    private float m_leftWaterExtend;

    [SerializeField]
    private float m_rightWaterExtend;

    /// <summary>
    /// Default gives each water tile a tenth of the texture's width.
    /// </summary>
    [SerializeField]
    private float m_waterTileSize = 0.1f;
}
