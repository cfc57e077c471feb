/*
 * Animates a snowfall of prefab copies parented to this object. Start picks one base drift for all
 * flakes and spawns each flake in one of three depth layers with its own speed and size. Every
 * Update first eases the shared wind toward a target, then moves each SnowFlake by its drift plus
 * the wind scaled by its layer factor, wrapping it inside the bounds. The wind alternates between
 * a steady wait of random length and a timed blend to a new random value.
 */
using UnityEngine;
using System.Collections.Generic;

public class Snow : MonoBehaviour
{
    private const float Z_POSITION = -3f;

    /// <summary>
    /// Holds one flake's transform with its fixed drift and the wrap half-extents copied from the
    /// spawner.
    /// </summary>
    public class SnowFlake
    {
        Transform m_snowFlake = null;
        Vector3 m_moveVector;
        float m_width;
        float m_height;
        float m_speedModyfier = 1;

        public SnowFlake ( Transform flake, Vector3 moveVector, float width, float height, float speedModyfier )
        {
            m_snowFlake = flake;
            m_moveVector = moveVector;
            m_width = width;
            m_height = height;
            m_speedModyfier = speedModyfier;
        }

        public void ProcesMovement ( Vector3 wind)
        {
            // Steps are per frame. Example: drift (0.5,-1,0) with factor 2 is (1,-2,0), and wind
            // (0.7,-0.1,0) times 2 adds (1.4,-0.2,0), so the flake moves (2.4,-2.2,0).
            m_snowFlake.localPosition += ( m_moveVector + wind * m_speedModyfier );
            Vector3 position = m_snowFlake.localPosition;
            // At most one wrap runs per frame: falling below -height sends the flake to the top at
            // the same x, and x is checked only when that did not happen.
            if ( position.y < -m_height )
            {
                m_snowFlake.localPosition = new Vector3 ( m_snowFlake.localPosition.x, m_height, Z_POSITION );
            }
            else
            {
                position = m_snowFlake.localPosition;
                if ( position.x > m_width )
                {
                    // Leaving one side re-enters from the other at the same height.
                    m_snowFlake.localPosition = new Vector3 ( -m_width, m_snowFlake.localPosition.y, Z_POSITION );
                }
                else
                {
                    position = m_snowFlake.localPosition;
                    if ( position.x < -m_width )
                    {
                        m_snowFlake.localPosition = new Vector3 ( m_width, m_snowFlake.localPosition.y, Z_POSITION );
                    }
                }
            }
        }
    }

    private List<SnowFlake> m_snow;

    [SerializeField]
    private GameObject m_snowFlakePrefab = null;
    [SerializeField]
    private int m_numberOfSnowFlakes = 200;
    [SerializeField]
    private Vector3 m_baseSpeed = new Vector3 ( 0.5f, -1, 0 );
    [SerializeField]
    private Vector3 m_minSpeed = new Vector3 ( -0.5f, -0.5f, 0 );
    [SerializeField]
    private Vector3 m_maxSpeed = new Vector3 ( 0.5f, -1, 0 );

    [SerializeField]
    private float m_minNormalSpeedModyfier = 0.8f;
    [SerializeField]
    private float m_maxNormalSpeedModyfier = 1.2f;
    [SerializeField]
    private float m_minMiddleSpeedModyfier = 2f;
    [SerializeField]
    private float m_maxMiddleSpeedModyfier = 3;
    [SerializeField]
    private float m_minNearSpeedModyfier = 4;
    [SerializeField]
    private float m_maxNearSpeedModyfier = 5;

    [SerializeField]
    private float m_minMiddleSize = 1.2f;
    [SerializeField]
    private float m_maxMiddleSize = 1.5f;
    [SerializeField]
    private float m_minNearSize = 2;
    [SerializeField]
    private float m_maxNearSize = 2.2f;

    [SerializeField]
    private float m_widthBounds = 2048;
    [SerializeField]
    private float m_heightBounds = 1750;

    [SerializeField]
    private Vector3 m_WindSpeed = new Vector3 ( 0, 0, 0 );

    /// <summary>
    /// Start and end points of the current wind blend.
    /// </summary>
    private Vector3 m_newWindSpeed = new Vector3 ( 0, 0, 0 );
    private Vector3 m_oldWindSpeed = new Vector3 ( 0, 0, 0 );
    [SerializeField]
    private Vector3 m_minWindSpeed = new Vector3 ( -0.7f, -0.1f, 0 );
    [SerializeField]
    private Vector3 m_maxWindSpeed = new Vector3 ( 0.7f, -0.7f, 0 );

    [SerializeField]
    private float m_minWindChangeTime = 9f;
    [SerializeField]
    private float m_maxWindChangeTime = 15f;
    [SerializeField]
    private float m_timeBalanceWind = 4f;

    /// <summary>
    /// Counts seconds left while the wind is steady, but a fraction going from 1 to 0 while
    /// blending; starting at 0 makes the first Update begin a blend.
    /// </summary>
    private float m_timeWind = 0;
    private bool m_balancingWind = false;

    void Start ()
    {
        m_snow = new List<SnowFlake> ();
        // Drawn once, so all flakes share one drift direction before layer scaling.
        m_baseSpeed = Vector3.Lerp ( m_minSpeed, m_maxSpeed,Random.value );
        for ( int i = 0 ; i < m_numberOfSnowFlakes ; ++i )
        {
            InitializeSnowFlake ();
        }
    }

    private void InitializeSnowFlake ()
    {
        Vector3 moveVecor = m_baseSpeed;
        Vector3 size = Vector3.one;
        // Integer Random.Range excludes the upper bound, giving layers 0, 1 or 2 with equal odds;
        // layer 0 keeps size 1.
        int random = Random.Range ( 0, 3 );
        float speedModyfier = 1;
        float sizeModyfier = 1;
        Vector3 startPos;

        switch ( random )
        {
            case 0:
                speedModyfier = Random.Range ( m_minNormalSpeedModyfier, m_maxNormalSpeedModyfier );
                break;
            case 1:
                speedModyfier = Random.Range ( m_minMiddleSpeedModyfier, m_maxMiddleSpeedModyfier );
                sizeModyfier = Random.Range ( m_minMiddleSize, m_maxMiddleSize );
                break;
            case 2:
                speedModyfier = Random.Range ( m_minNearSpeedModyfier, m_maxNearSpeedModyfier );
                sizeModyfier = Random.Range ( m_minNearSize, m_maxNearSize );
                break;
            default:
                break;
        }
        // The same factor later scales the wind, so near flakes both fall and drift faster.
        moveVecor *= speedModyfier;
        size *= sizeModyfier;

        startPos = new Vector3 ( Random.Range ( -m_widthBounds, m_widthBounds ), Random.Range ( -m_heightBounds, m_heightBounds ), Z_POSITION );

        InstantiateSnowFlake ( startPos, size, moveVecor, speedModyfier );
    }

    void Update ()
    {
        ProcessWind ();
        for ( int i = 0 ; i < m_snow.Count ; ++i )
        {
            m_snow [ i ].ProcesMovement ( m_WindSpeed );
        }
    }

    private void InstantiateSnowFlake ( Vector3 startPos, Vector3 size, Vector3 moveVector, float speedModyfier )
    {
        // With no prefab, no flakes are made and Update moves nothing.
        if ( m_snowFlakePrefab == null )
            return;

        GameObject flake = (GameObject)Instantiate ( m_snowFlakePrefab, this.transform.position, Quaternion.identity );
        Transform flakeTranform = flake.transform;
        flakeTranform.localScale = size;
        flakeTranform.parent = this.transform;
        // Set after parenting so that startPos is relative to this object.
        flakeTranform.localPosition = startPos;
        m_snow.Add ( new SnowFlake ( flakeTranform, moveVector, m_widthBounds, m_heightBounds,speedModyfier ) );
    }

    private void ProcessWind ()
    {
        if ( m_balancingWind )
        {
            // With m_timeBalanceWind at 4, the fraction falls from 1 to 0 over 4 seconds; after 2
            // seconds the wind is halfway from old to new.
            m_timeWind -= Time.deltaTime / m_timeBalanceWind;
            m_WindSpeed = Vector3.Lerp ( m_oldWindSpeed, m_newWindSpeed, 1 - m_timeWind );
            // Vector3.Lerp clamps its parameter, so the wind rests exactly on the target when the
            // blend ends.
            if ( m_timeWind <= 0 )
            {
                m_balancingWind = false;
                m_timeWind = Random.Range ( m_minWindChangeTime, m_maxWindChangeTime );
            }
        }
        else
        {
            m_timeWind -= Time.deltaTime;
            if ( m_timeWind <= 0 )
            {
                m_balancingWind = true;
                m_oldWindSpeed = m_WindSpeed;
                m_newWindSpeed = Vector3.Lerp ( m_minWindSpeed, m_maxWindSpeed, Random.value );
                // 1 marks the full remaining blend fraction for the branch above.
                m_timeWind = 1;
            }
        }
        
    }
}
