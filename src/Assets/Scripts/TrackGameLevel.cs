/*
 * Builds a track level on a 15 by 11 grid from inspector data. Init places key tiles and key
 * walls, lays straight roads between tiles whose facing sides can connect with no wall in between,
 * and picks tile sprites from the resulting neighbor counts. It then surrounds the track with
 * walls in three passes, the later two of which read the orientation names written by earlier
 * ones. Every placed object goes into the _allTiles grid, which all later steps query, so the
 * calls in Init must run in the order shown. Teleporters, switch-gate pairs, an optional
 * background with arrow guides and random decorations are added afterwards, and ResetGates and
 * ResetTeleporters restore gates, switches and teleporter colliders once Init has filled their
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour holding one level's layout data and the scene objects built from it; Start is
/// empty, so Init has to be called from outside.
/// </summary>
public class TrackGameLevel : MonoBehaviour
{

    public int _availableUpArrows = 1;
    public int _availableDownArrows = 1;
    public int _availableRightArrows = 1;
    public int _availableLeftArrows = 1;

    public int _availableLoopArrows = 0;

    /// <summary>
    /// Key tile data read once by InitKeyTiles; each entry's position is a grid cell truncated to
    /// int for indexing, so it must lie inside the grid or the array access throws.
    /// </summary>
    public List<KeyTrackTile> tiles;
    /// <summary>
    /// Key wall data read by InitKeyWalls; only Corner and Normal entries produce objects, other
    /// wall types are ignored.
    /// </summary>
    public List<KeyTrackWall> walls;
    /// <summary>
    /// The tile prefabs (start, finish, intersection, road, dead end, obstacle) need a
    /// TrackGameTile component and the wall, edge and corner prefabs a TrackGameWall component,
    /// because the build steps call GetComponent on them without null checks.
    /// </summary>
    public GameObject startTilePrefab;
    public GameObject finishTilePrefab;
    public GameObject intersectionTilePrefab;
    public GameObject roadTilePrefab;
    public GameObject deadEndPrefab;
    public GameObject wallTilePrefab;
    public GameObject wallEdgePrefab;
    public GameObject wallCornerPrefab;
    public GameObject obstacleTilePrefab;
    /// <summary>
    /// Decoration sprites for GenerateBgObjects; names containing "Tree" (without "Ice") or "Cone"
    /// are scaled down in GetRandomBgElement, and an empty list means no decorations are placed.
    /// </summary>
    public List<Sprite> bgSprites;
    /// <summary>
    /// Optional; when null, InitBackground leaves the level select background as it is and
    /// arrowGuides stays empty.
    /// </summary>
    public GameObject backgroundPrefab;

    /// <summary>
    /// Grid size in cells; Init sizes _allTiles from these and every grid scan and border check
    /// uses them, so a subclass must change them before Init runs.
    /// </summary>
    protected int HORIZONTAL_TILES = 15;
    protected int VERTICAL_TILES = 11;
    /// <summary>
    /// World distance between neighbouring cell centres. Cell (x, y) sits at firstTilePos.x + x *
    /// TILE_OFFSET and firstTilePos.y - y * TILE_OFFSET, so grid y grows downward on screen; for
    /// cell (2, 3) that is x = -9 + 3.58 = -5.42 and y = 6 - 5.37 = 0.63.
    /// </summary>
    protected float TILE_OFFSET = 1.79f;
    /// <summary>
    /// Distance in world units that edge pieces are moved along x or y away from their cell centre.
    /// </summary>
    protected float WALL_TIP_OFFSET = 0.3f;
    /// <summary>
    /// World position of cell (0, 0), the top-left corner of the grid, since x is added and y is
    /// subtracted.
    /// </summary>
    protected Vector3 firstTilePos = new Vector3(-9f, 6f, 0);

    /// <summary>
    /// Set by InitKeyTiles to the StartTile object; if the data holds several start tiles the last
    /// one wins, and it stays null when there are none.
    /// </summary>
    public GameObject startTile { get; private set; }
    /// <summary>
    /// Key tiles and key walls in data order; roads and generated walls are only in _allTiles.
    /// InitRoads pairs entries of this list, so its order decides which partner a tile side is
    /// joined to.
    /// </summary>
    private List<GameObject> _baseTiles;

    // this array contains the level structure. All tiles, roads and walls are stored here. Empty slots are null.
    public GameObject[,] _allTiles;

    /// <summary>
    /// After InitTeleporters this holds only teleporters that found a pair; ResetTeleporters walks
    /// this list.
    /// </summary>
    private List<GameObject> _teleporterObjects;
    /// <summary>
    /// Teleporter data; each entry's colour picks one of four prefabs from TrackGameManager, and
    /// entries of any other colour are skipped.
    /// </summary>
    public List<KeyTrackTeleporter> _levelTeleporters;

    /// <summary>
    /// Switch and gate placement data; the first entry uses the standard prefabs, every later one
    /// the green ones.
    /// </summary>
    public List<KeySwitchGate> _switchGates;
    /// <summary>
    /// Built by InitSwitchGates in step with _switches, so the same index holds a gate and the
    /// switch initialised with it.
    /// </summary>
    private List<GameObject> _gates;
    private List<GameObject> _switches;

    /// <summary>
    /// Compared with TrackGameManager.Instance.LAST_TUTORIAL_LEVEL to tint the start line, and with
    /// 5 in DisabledTutorialParticles.
    /// </summary>
    public int _levelID = 1;
    /// <summary>
    /// Must be assigned: Init sets its volume and plays it without a null check.
    /// </summary>
    public AudioSource levelMusic;

    /// <summary>
    /// Cleared and refilled by InitBackground, so anything assigned in the inspector is replaced.
    /// </summary>
    public List<GameObject> arrowGuides;

    public bool isBonusRace = false;

    /// <summary>
    /// Passed to TrackGameManager.Instance.ZoomCamera at the end of Init.
    /// </summary>
    public float levelZoom = 1f;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Each step depends on the grid left by the one before: roads need key tiles and key walls in
    /// _allTiles for their wall check, sprite selection needs the neighborCount values set while
    /// building roads, the wall passes read the tiles and then each other's orientation names,
    /// InitSwitchGates parents each switch under the object at its gate cell, and decorations go
    /// only into cells that are still empty or walled. Virtual so a subclass can extend the build.
    /// </summary>
    public virtual void Init()
    {
        // Every cell starts null, which all later passes read as empty space.
        _allTiles = new GameObject[HORIZONTAL_TILES, VERTICAL_TILES];
        _baseTiles = new List<GameObject>();

        InitKeyTiles();
        InitKeyWalls();
        InitRoads();
        UpdateIntersectionTiles();
        SurroundRoadsWithWalls();
        AddOuterWalls();
        AdjustWallExtremes();
        InitTeleporters();
        InitSwitchGates();
        InitBackground();

        // Competition mode gets no random decorations.
        if (!TrackGameManager.Instance._competitionMode)
        {
            GenerateBgObjects();
        }

        // Fixed music volume of 0.4 on the 0 to 1 scale of AudioSource.volume.
        levelMusic.volume = 0.4f;
        levelMusic.Play();

        TrackGameManager.Instance.ZoomCamera(levelZoom);

    }

    /// <summary>
    /// Creates one object per KeyTrackTile at its cell's world position, writes it into both
    /// _allTiles and _baseTiles and hands the data to TrackGameTile.Init; an entry whose type has
    /// no case is skipped. Two entries at the same cell both stay in _baseTiles, but the later one
    /// overwrites the grid slot.
    /// </summary>
    private void InitKeyTiles()
    {
        foreach (var tile in tiles)
        {
            switch (tile.type)
            {
                case TileType.StartTile:
                    var start = Instantiate(startTilePrefab, new Vector3(firstTilePos.x + tile.position.x * TILE_OFFSET, firstTilePos.y - tile.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    // The orientation enum's numeric value is used directly as the z rotation in
                    // degrees.
                    start.transform.eulerAngles = new Vector3(0, 0, (int)tile.orientation);
                    startTile = start;
                    _baseTiles.Add(start);
                    _allTiles[(int)tile.position.x, (int)tile.position.y] = start;
                    start.GetComponent<TrackGameTile>().Init(tile);
                    // Tutorial levels, up to and including LAST_TUTORIAL_LEVEL and only outside
                    // competition mode, tint the start tile's StartLine child; the prefab must
                    // have a child with that name and a SpriteRenderer.
                    if (_levelID <= TrackGameManager.Instance.LAST_TUTORIAL_LEVEL && !TrackGameManager.Instance._competitionMode)
                    {
                        startTile.transform.Find("StartLine").GetComponent<SpriteRenderer>().color = new Color(0.6f, 0.45f, 1f);
                    }
                    break;

                case TileType.EndTile:
                    var end = Instantiate(finishTilePrefab, new Vector3(firstTilePos.x + tile.position.x * TILE_OFFSET, firstTilePos.y - tile.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    end.transform.eulerAngles = new Vector3(0, 0, (int)tile.orientation);
                    _baseTiles.Add(end);
                    _allTiles[(int)tile.position.x, (int)tile.position.y] = end;
                    end.GetComponent<TrackGameTile>().Init(tile);
                    break;

                case TileType.IntersectionTile:
                    // Intersections are never rotated; UpdateIntersectionTiles later picks their
                    // sprite from how many roads join them.
                    var intersection = Instantiate(intersectionTilePrefab, new Vector3(firstTilePos.x + tile.position.x * TILE_OFFSET, firstTilePos.y - tile.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    _baseTiles.Add(intersection);
                    _allTiles[(int)tile.position.x, (int)tile.position.y] = intersection;
                    intersection.GetComponent<TrackGameTile>().Init(tile);
                    break;

                case TileType.Obstacle:
                    var obstacle = Instantiate(obstacleTilePrefab, new Vector3(firstTilePos.x + tile.position.x * TILE_OFFSET, firstTilePos.y - tile.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    obstacle.transform.eulerAngles = new Vector3(0, 0, (int)tile.orientation);
                    _baseTiles.Add(obstacle);
                    _allTiles[(int)tile.position.x, (int)tile.position.y] = obstacle;
                    obstacle.GetComponent<TrackGameTile>().Init(tile);
                    break;

                case TileType.DeadEnd:
                    var deadEnd = Instantiate(deadEndPrefab, new Vector3(firstTilePos.x + tile.position.x * TILE_OFFSET, firstTilePos.y - tile.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    deadEnd.transform.eulerAngles = new Vector3(0, 0, (int)tile.orientation);
                    _baseTiles.Add(deadEnd);
                    _allTiles[(int)tile.position.x, (int)tile.position.y] = deadEnd;
                    deadEnd.GetComponent<TrackGameTile>().Init(tile);
                    break;
            }
        }
    }

    /// <summary>
    /// Places Corner and Normal key walls the same way InitKeyTiles places tiles. Key walls are
    /// added to _baseTiles too, which is why InitRoads skips entries that have no TrackGameTile.
    /// </summary>
    public void InitKeyWalls()
    {
        foreach (var wall in walls)
        {
            switch (wall.type)
            {
                case WallType.Corner:
                    var corner = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + wall.position.x * TILE_OFFSET, firstTilePos.y - wall.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    corner.transform.eulerAngles = new Vector3(0, 0, (int)wall.orientation);
                    _baseTiles.Add(corner);
                    _allTiles[(int)wall.position.x, (int)wall.position.y] = corner;
                    // Stores the enum member name; AddOuterWalls and AdjustWallExtremes compare
                    // these names with strings such as "Horizontal", "Vertical", "TopLeft" and
                    // "BottomRight", so a key wall joins their corner and tip logic only if its
                    // orientation name matches one of them.
                    corner.GetComponent<TrackGameWall>().orientationName = wall.orientation.ToString();
                    break;

                case WallType.Normal:
                    var normal = Instantiate(wallTilePrefab, new Vector3(firstTilePos.x + wall.position.x * TILE_OFFSET, firstTilePos.y - wall.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    normal.transform.eulerAngles = new Vector3(0, 0, (int)wall.orientation);
                    _baseTiles.Add(normal);
                    _allTiles[(int)wall.position.x, (int)wall.position.y] = normal;
                    normal.GetComponent<TrackGameWall>().orientationName = wall.orientation.ToString();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Tries every ordered pair of key tiles, so each pair is seen twice. A pair qualifies when any
    /// side of one is Possible and the opposite side of the other is Possible;
    /// BuildRoadlBetweenTiles then checks that the direction fits. Once a road is built both sides
    /// become Exists, so the reversed pair and any later pair using those sides fall through, which
    /// means a side joins the first qualifying partner in _baseTiles order, not necessarily the
    /// nearest.
    /// </summary>
    private void InitRoads()
    {

        foreach (var tile in _baseTiles)
        {
            if (tile.GetComponent<TrackGameTile>() == null) continue;

            foreach (var otherTile in _baseTiles)
            {
                if (tile == otherTile) continue;
                if (otherTile.GetComponent<TrackGameTile>() == null) continue;

                if ((tile.GetComponent<TrackGameTile>().neighborRight == NeighborState.Possible && otherTile.GetComponent<TrackGameTile>().neighborLeft == NeighborState.Possible) ||
                        (tile.GetComponent<TrackGameTile>().neighborLeft == NeighborState.Possible && otherTile.GetComponent<TrackGameTile>().neighborRight == NeighborState.Possible) ||
                    (tile.GetComponent<TrackGameTile>().neighborUp == NeighborState.Possible && otherTile.GetComponent<TrackGameTile>().neighborDown == NeighborState.Possible) ||
                    (tile.GetComponent<TrackGameTile>().neighborDown == NeighborState.Possible && otherTile.GetComponent<TrackGameTile>().neighborUp == NeighborState.Possible))
                {
                    var dif = otherTile.GetComponent<TrackGameTile>().gridInfos.position - tile.GetComponent<TrackGameTile>().gridInfos.position;
                    // Zero only when the tiles share a row or a column: (2, 5) and (6, 5) give (4,
                    // 0) and go on, while (2, 5) and (6, 7) give (4, 2) and are skipped.
                    if (dif.x * dif.y == 0)
                    {
                        BuildRoadlBetweenTiles(tile, otherTile);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the one direction in which the two tiles face each other, using the sign of their
    /// position difference, and scans from the lower to the higher coordinate inclusive. If no wall
    /// is found it marks both sides Exists, adds one to each tile's neighborCount and fills the
    /// empty cells between them with road pieces.
    /// </summary>
    private void BuildRoadlBetweenTiles(GameObject firstTile, GameObject secondTile)
    {
        // this function checks if there is a wall between the two tiles, then does not build if there is
        var startValueX = 0;
        var startValueY = 0;
        var endValueX = 0;
        var endValueY = 0;
        var roadOrient = TileOrientation.Right;

        var diff = secondTile.GetComponent<TrackGameTile>().gridInfos.position - firstTile.GetComponent<TrackGameTile>().gridInfos.position;

        // Example: first tile at (2, 5) with right Possible and second at (6, 5) with left
        // Possible gives diff.x = 4, so this branch scans x = 2 to 6 on row 5.
        if (firstTile.GetComponent<TrackGameTile>().neighborRight == NeighborState.Possible && secondTile.GetComponent<TrackGameTile>().neighborLeft == NeighborState.Possible && diff.x > 0)
        {
            startValueX = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            startValueY = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.y;
            endValueX = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            endValueY = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.y;
            for (int a = startValueX; a <= endValueX; a++)
            {
                for (int b = startValueY; b <= endValueY; b++)
                {
                    // Returning here leaves both sides Possible, so another pair in InitRoads can
                    // still use them.
                    if (_allTiles[a, b] != null && _allTiles[a, b].GetComponent<TrackGameWall>() != null) return;
                }
            }

            roadOrient = TileOrientation.Right;

            firstTile.GetComponent<TrackGameTile>().neighborRight = NeighborState.Exists;
            secondTile.GetComponent<TrackGameTile>().neighborLeft = NeighborState.Exists;
            firstTile.GetComponent<TrackGameTile>().neighborCount++;
            secondTile.GetComponent<TrackGameTile>().neighborCount++;
        }
        else if (firstTile.GetComponent<TrackGameTile>().neighborLeft == NeighborState.Possible && secondTile.GetComponent<TrackGameTile>().neighborRight == NeighborState.Possible && diff.x < 0)
        {
            // The first tile lies to the right, so the scan runs from the second tile's column to
            // the first's; horizontal roads use the Right orientation whichever tile is on the
            // left.
            startValueX = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            startValueY = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.y;
            endValueX = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            endValueY = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.y;

            roadOrient = TileOrientation.Right;

            for (int a = startValueX; a <= endValueX; a++)
            {
                for (int b = startValueY; b <= endValueY; b++)
                {
                    if (_allTiles[a, b] != null && _allTiles[a, b].GetComponent<TrackGameWall>() != null) return;
                }
            }

            firstTile.GetComponent<TrackGameTile>().neighborLeft = NeighborState.Exists;
            secondTile.GetComponent<TrackGameTile>().neighborRight = NeighborState.Exists;
            firstTile.GetComponent<TrackGameTile>().neighborCount++;
            secondTile.GetComponent<TrackGameTile>().neighborCount++;
        }
        else if (firstTile.GetComponent<TrackGameTile>().neighborUp == NeighborState.Possible && secondTile.GetComponent<TrackGameTile>().neighborDown == NeighborState.Possible && diff.y < 0)
        {
            // Up means towards a smaller grid y, so diff.y < 0 puts the second tile above and the
            // scan starts at its row. Both vertical cases give the road the Up orientation.
            startValueX = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            startValueY = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.y;
            endValueX = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            endValueY = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.y;

            roadOrient = TileOrientation.Up;

            for (int a = startValueX; a <= endValueX; a++)
            {
                for (int b = startValueY; b <= endValueY; b++)
                {
                    if (_allTiles[a, b] != null && _allTiles[a, b].GetComponent<TrackGameWall>() != null) return;
                }
            }

            firstTile.GetComponent<TrackGameTile>().neighborUp = NeighborState.Exists;
            secondTile.GetComponent<TrackGameTile>().neighborDown = NeighborState.Exists;
            firstTile.GetComponent<TrackGameTile>().neighborCount++;
            secondTile.GetComponent<TrackGameTile>().neighborCount++;
        }
        else if (firstTile.GetComponent<TrackGameTile>().neighborDown == NeighborState.Possible && secondTile.GetComponent<TrackGameTile>().neighborUp == NeighborState.Possible && diff.y > 0)
        {
            // The second tile is below the first, so the scan runs from the first tile's row
            // downward.
            startValueX = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            startValueY = (int)firstTile.GetComponent<TrackGameTile>().gridInfos.position.y;
            endValueX = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.x;
            endValueY = (int)secondTile.GetComponent<TrackGameTile>().gridInfos.position.y;

            roadOrient = TileOrientation.Up;

            for (int a = startValueX; a <= endValueX; a++)
            {
                for (int b = startValueY; b <= endValueY; b++)
                {
                    if (_allTiles[a, b] != null && _allTiles[a, b].GetComponent<TrackGameWall>() != null) return;
                }
            }

            firstTile.GetComponent<TrackGameTile>().neighborDown = NeighborState.Exists;
            secondTile.GetComponent<TrackGameTile>().neighborUp = NeighborState.Exists;
            firstTile.GetComponent<TrackGameTile>().neighborCount++;
            secondTile.GetComponent<TrackGameTile>().neighborCount++;
        }
        else
        {
            // No facing pair of Possible sides matches the actual direction between the tiles, so
            // no state changes and no road is built.
            return;
        }

        // The two endpoints and any other key tile in the span are occupied and skipped; only null
        // cells receive a road. Roads are stored in _allTiles but not in _baseTiles, so they never
        // take part in InitRoads pairing.
        for (int a = startValueX; a <= endValueX; a++)
        {
            for (int b = startValueY; b <= endValueY; b++)
            {
                if (_allTiles[a, b] == null)
                {
                    var road = Instantiate(roadTilePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    road.transform.eulerAngles = new Vector3(0, 0, (int)roadOrient);
                    _allTiles[a, b] = road;
                    // A straight piece always links exactly two sides, the count that
                    // UpdateIntersectionTiles maps to the regular sprite.
                    road.GetComponent<TrackGameTile>().neighborCount = 2;

                    // Because the tiles share a row or a column, exactly one of these holds: equal
                    // rows give a horizontal road, equal columns a vertical one.
                    if (startValueY == endValueY)
                    {
                        road.GetComponent<TrackGameTile>().neighborLeft = NeighborState.Exists;
                        road.GetComponent<TrackGameTile>().neighborRight = NeighborState.Exists;
                    }
                    else if (startValueX == endValueX)
                    {
                        road.GetComponent<TrackGameTile>().neighborUp = NeighborState.Exists;
                        road.GetComponent<TrackGameTile>().neighborDown = NeighborState.Exists;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks sprites from the final neighborCount of each tile object in the grid, road pieces
    /// included. A DeadEnd with one road gets the regular sprite, an intersection with two roads
    /// the corner sprite, any other tile with two the regular one, and an intersection with three
    /// the T sprite. Other combinations, such as an intersection with four roads or a tile with
    /// none, are left unchanged.
    /// </summary>
    private void UpdateIntersectionTiles()
    {
        foreach (var tile in _allTiles)
        {
            if (tile == null || tile.GetComponent<TrackGameTile>() == null) continue;

            if (tile.GetComponent<TrackGameTile>().neighborCount == 1 && tile.GetComponent<TrackGameTile>().gridInfos.type == TileType.DeadEnd)
            {
                tile.GetComponent<TrackGameTile>().AdjustSpriteRegular();
            }
            else if (tile.GetComponent<TrackGameTile>().neighborCount == 2)
            {
                if (tile.GetComponent<TrackGameTile>().gridInfos.type == TileType.IntersectionTile)
                {
                    tile.GetComponent<TrackGameTile>().AdjustSpriteCorner();
                }
                else
                {
                    tile.GetComponent<TrackGameTile>().AdjustSpriteRegular();
                }
            }
            else if (tile.GetComponent<TrackGameTile>().gridInfos.type == TileType.IntersectionTile && tile.GetComponent<TrackGameTile>().neighborCount == 3)
            {
                tile.GetComponent<TrackGameTile>().AdjustSpriteT();
            }

        }
    }
    /// <summary>
    /// Fills each empty cell next to the track with a wall piece. Non-wall neighbours add to a
    /// mask, left 8, right 2, above (b - 1) 1 and below (b + 1) 4, and the switch maps the mask to
    /// a piece, rotation and orientationName. Example: a road above and a road to the right give 1
    /// + 2 = 3, a TopRight corner. Walls placed earlier in this scan have TrackGameWall, so they
    /// never add to a later cell's mask.
    /// </summary>
    private void SurroundRoadsWithWalls()
    {
        for (int a = 0; a < HORIZONTAL_TILES; a++)
        {
            for (int b = 0; b < VERTICAL_TILES; b++)
            {
                int val = 0;
                if (_allTiles[a, b] != null) continue; // do not place walls at tile positions

                // The neighbour is read as a TrackGameTile, which holds here because only key
                // tiles, key walls and roads are in the grid at this point.
                if (a != 0 && _allTiles[a - 1, b] != null && _allTiles[a - 1, b].GetComponent<TrackGameWall>() == null)
                {
                    // A start tile turned to 180 or an end tile at 0 on the left makes continue
                    // skip the whole cell, not just this side, so it stays empty even if other
                    // sides have roads; the other three sides use their own angle pairs. The angle
                    // is truncated to int before comparing.
                    if ((_allTiles[a - 1, b].GetComponent<TrackGameTile>().gridInfos.type == TileType.StartTile && (int)_allTiles[a - 1, b].GetComponent<TrackGameTile>().transform.eulerAngles.z == 180) ||
                        (_allTiles[a - 1, b].GetComponent<TrackGameTile>().gridInfos.type == TileType.EndTile && (int)_allTiles[a - 1, b].GetComponent<TrackGameTile>().transform.eulerAngles.z == 0))
                    {
                        continue;
                    }
                    val += 8;
                }
                if (a != HORIZONTAL_TILES - 1 && _allTiles[a + 1, b] != null && _allTiles[a + 1, b].GetComponent<TrackGameWall>() == null)
                {
                    if ((_allTiles[a + 1, b].GetComponent<TrackGameTile>().gridInfos.type == TileType.StartTile && (int)_allTiles[a + 1, b].GetComponent<TrackGameTile>().transform.eulerAngles.z == 0) ||
                        (_allTiles[a + 1, b].GetComponent<TrackGameTile>().gridInfos.type == TileType.EndTile && (int)_allTiles[a + 1, b].GetComponent<TrackGameTile>().transform.eulerAngles.z == 180))
                    {
                        continue;
                    }
                    val += 2;
                }
                if (b != 0 && _allTiles[a, b - 1] != null && _allTiles[a, b - 1].GetComponent<TrackGameWall>() == null)
                {
                    if ((_allTiles[a, b - 1].GetComponent<TrackGameTile>().gridInfos.type == TileType.StartTile && (int)_allTiles[a, b - 1].GetComponent<TrackGameTile>().transform.eulerAngles.z == 90) ||
                        (_allTiles[a, b - 1].GetComponent<TrackGameTile>().gridInfos.type == TileType.EndTile && (int)_allTiles[a, b - 1].GetComponent<TrackGameTile>().transform.eulerAngles.z == 270))
                    {
                        continue;
                    }
                    val += 1;
                }
                if (b != VERTICAL_TILES - 1 && _allTiles[a, b + 1] != null && _allTiles[a, b + 1].GetComponent<TrackGameWall>() == null)
                {
                    if ((_allTiles[a, b + 1].GetComponent<TrackGameTile>().gridInfos.type == TileType.StartTile && (int)_allTiles[a, b + 1].GetComponent<TrackGameTile>().transform.eulerAngles.z == 270) ||
                        (_allTiles[a, b + 1].GetComponent<TrackGameTile>().gridInfos.type == TileType.EndTile && (int)_allTiles[a, b + 1].GetComponent<TrackGameTile>().transform.eulerAngles.z == 90))
                    {
                        continue;
                    }
                    val += 4;
                }


                switch (val)
                {
                    // Masks 1, 4 and 5 mean track only above, only below or both: a straight wall
                    // rotated 90 and named Horizontal.
                    case 1:
                    case 4:
                    case 5:
                        var wNormal = Instantiate(wallTilePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wNormal.transform.eulerAngles = new Vector3(0, 0, 90);
                        wNormal.GetComponent<TrackGameWall>().orientationName = "Horizontal";
                        _allTiles[a, b] = wNormal;
                        break;
                    // Masks 2, 8 and 10 mean track only right, only left or both: an unrotated
                    // straight wall named Vertical.
                    case 2:
                    case 8:
                    case 10:
                        var wNormal2 = Instantiate(wallTilePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wNormal2.transform.eulerAngles = new Vector3(0, 0, 0);
                        wNormal2.GetComponent<TrackGameWall>().orientationName = "Vertical";
                        _allTiles[a, b] = wNormal2;
                        break;
                    case 3:
                        var wCorner = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner.transform.eulerAngles = new Vector3(0, 0, 360);
                        wCorner.GetComponent<TrackGameWall>().orientationName = "TopRight";
                        _allTiles[a, b] = wCorner;
                        break;
                    case 6:
                        var wCorner2 = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner2.transform.eulerAngles = new Vector3(0, 0, 270);
                        wCorner2.GetComponent<TrackGameWall>().orientationName = "BottomRight";
                        _allTiles[a, b] = wCorner2;
                        break;
                    // Track above, to the right and below: an edge piece moved left by
                    // WALL_TIP_OFFSET.
                    case 7:
                        var wEdge = Instantiate(wallEdgePrefab, new Vector3(-1f * WALL_TIP_OFFSET + firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge.transform.eulerAngles = new Vector3(0, 0, 270);
                        wEdge.GetComponent<TrackGameWall>().orientationName = "Horizontal";
                        _allTiles[a, b] = wEdge;
                        break;
                    case 9:
                        var wCorner3 = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner3.transform.eulerAngles = new Vector3(0, 0, 90 + 360);
                        wCorner3.GetComponent<TrackGameWall>().orientationName = "TopLeft";
                        _allTiles[a, b] = wCorner3;
                        break;
                    // Track above, to the left and to the right: an edge piece raised by
                    // WALL_TIP_OFFSET; mask 14 further down uses the same raise with a 180
                    // rotation.
                    case 11:
                        var wEdge2 = Instantiate(wallEdgePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET + WALL_TIP_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge2.transform.eulerAngles = new Vector3(0, 0, 0);
                        wEdge2.GetComponent<TrackGameWall>().orientationName = "Vertical";
                        _allTiles[a, b] = wEdge2;
                        break;
                    case 12:
                        var wCorner4 = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner4.transform.eulerAngles = new Vector3(0, 0, 180);
                        wCorner4.GetComponent<TrackGameWall>().orientationName = "BottomLeft";
                        _allTiles[a, b] = wCorner4;
                        break;
                    // Track above, below and to the left: an edge piece moved right by
                    // WALL_TIP_OFFSET.
                    case 13:
                        var wEdge3 = Instantiate(wallEdgePrefab, new Vector3(WALL_TIP_OFFSET + firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge3.transform.eulerAngles = new Vector3(0, 0, 90);
                        wEdge3.GetComponent<TrackGameWall>().orientationName = "Horizontal";
                        _allTiles[a, b] = wEdge3;
                        break;
                    case 14:
                        var wEdge4 = Instantiate(wallEdgePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET + WALL_TIP_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge4.transform.eulerAngles = new Vector3(0, 0, 180);
                        wEdge4.GetComponent<TrackGameWall>().orientationName = "Vertical";
                        _allTiles[a, b] = wEdge4;
                        break;
                    // Track on all four sides: a single wall named AllAround, a name none of the
                    // later name checks match.
                    case 15:
                        var w = Instantiate(wallTilePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        w.transform.eulerAngles = new Vector3(0, 0, 0);
                        w.GetComponent<TrackGameWall>().orientationName = "AllAround";
                        _allTiles[a, b] = w;
                        break;
                    // Every mask from 1 to 15 has a case, so only mask 0, no track on any side,
                    // reaches here and the cell stays empty.
                    default:
                        continue;
                }
            }
        }
    }

    /// <summary>
    /// Second wall pass over empty cells and existing walls, skipping cells that hold track. It
    /// builds a mask from neighbouring walls whose orientationName points toward this cell, with
    /// the same weights as SurroundRoadsWithWalls, and a mask of two perpendicular directions (3,
    /// 6, 9 or 12) places a corner joining the two wall runs. Example: a Vertical wall above and a
    /// Horizontal wall to the right give 1 + 2 = 3, a BottomLeft corner rotated 180. The scan goes
    /// column by column, top to bottom, so the cells above and to the left are already updated when
    /// a cell is checked.
    /// </summary>
    private void AddOuterWalls()
    {
        for (int a = 0; a < HORIZONTAL_TILES; a++)
        {
            for (int b = 0; b < VERTICAL_TILES; b++)
            {
                int val = 0;
                if (_allTiles[a, b] != null && _allTiles[a, b].GetComponent<TrackGameWall>() == null) continue; // only place outter walls where there is space

                if (a != 0 && _allTiles[a - 1, b] != null && _allTiles[a - 1, b].GetComponent<TrackGameWall>() != null)
                {
                    if (_allTiles[a - 1, b].GetComponent<TrackGameWall>().orientationName == "Horizontal" ||
                        _allTiles[a - 1, b].GetComponent<TrackGameWall>().orientationName == "TopLeft" ||
                        _allTiles[a - 1, b].GetComponent<TrackGameWall>().orientationName == "BottomLeft")
                    {
                        val += 8;
                    }
                }
                if (a != HORIZONTAL_TILES - 1 && _allTiles[a + 1, b] != null && _allTiles[a + 1, b].GetComponent<TrackGameWall>() != null)
                {
                    if (_allTiles[a + 1, b].GetComponent<TrackGameWall>().orientationName == "Horizontal" ||
                        _allTiles[a + 1, b].GetComponent<TrackGameWall>().orientationName == "TopRight" ||
                        _allTiles[a + 1, b].GetComponent<TrackGameWall>().orientationName == "BottomRight")
                    {
                        val += 2;
                    }
                }
                if (b != 0 && _allTiles[a, b - 1] != null && _allTiles[a, b - 1].GetComponent<TrackGameWall>() != null)
                {
                    if (_allTiles[a, b - 1].GetComponent<TrackGameWall>().orientationName == "Vertical" ||
                        _allTiles[a, b - 1].GetComponent<TrackGameWall>().orientationName == "TopLeft" ||
                        _allTiles[a, b - 1].GetComponent<TrackGameWall>().orientationName == "TopRight")
                    {
                        val += 1;
                    }
                }
                if (b != VERTICAL_TILES - 1 && _allTiles[a, b + 1] != null && _allTiles[a, b + 1].GetComponent<TrackGameWall>() != null)
                {
                    // A wall below whose z rotation reads exactly 90 is ignored before its name is
                    // checked.
                    if (!(_allTiles[a, b + 1].GetComponent<TrackGameWall>().transform.eulerAngles.z == 90))
                    {
                        if (_allTiles[a, b + 1].GetComponent<TrackGameWall>().orientationName == "Vertical" ||
                        _allTiles[a, b + 1].GetComponent<TrackGameWall>().orientationName == "BottomLeft" ||
                        _allTiles[a, b + 1].GetComponent<TrackGameWall>().orientationName == "BottomRight")
                        {
                            val += 4;
                        }
                    }
                }

                switch (val)
                {
                    case 3:
                        var wCorner = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner.transform.eulerAngles = new Vector3(0, 0, 180);
                        wCorner.GetComponent<TrackGameWall>().orientationName = "BottomLeft";
                        // An existing wall in the cell is destroyed and replaced; Unity's Destroy
                        // takes effect at the end of the frame, but the grid slot points to the
                        // new corner at once.
                        if (_allTiles[a, b] != null)
                        {
                            Destroy(_allTiles[a, b]);
                        }
                        _allTiles[a, b] = wCorner;
                        break;
                    case 6:
                        var wCorner2 = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner2.transform.eulerAngles = new Vector3(0, 0, 360 + 90);
                        wCorner2.GetComponent<TrackGameWall>().orientationName = "TopLeft";
                        if (_allTiles[a, b] != null)
                        {
                            Destroy(_allTiles[a, b]);
                        }
                        _allTiles[a, b] = wCorner2;
                        break;
                    case 9:
                        var wCorner3 = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner3.transform.eulerAngles = new Vector3(0, 0, 270);
                        wCorner3.GetComponent<TrackGameWall>().orientationName = "BottomRight";
                        if (_allTiles[a, b] != null)
                        {
                            Destroy(_allTiles[a, b]);
                        }
                        _allTiles[a, b] = wCorner3;
                        break;
                    case 12:
                        var wCorner4 = Instantiate(wallCornerPrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wCorner4.transform.eulerAngles = new Vector3(0, 0, 360);
                        wCorner4.GetComponent<TrackGameWall>().orientationName = "TopRight";
                        if (_allTiles[a, b] != null)
                        {
                            Destroy(_allTiles[a, b]);
                        }
                        _allTiles[a, b] = wCorner4;
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Third pass over wall cells only: it recomputes the same wall-name mask and, when exactly one
    /// neighbour joins the wall (mask 1, 2, 4 or 8), swaps the piece for an edge shifted by
    /// WALL_TIP_OFFSET toward that neighbour. Walls with no joining neighbour or with several are
    /// kept. Example: a wall whose only joining neighbour is a Vertical wall above gets mask 1 and
    /// becomes a Vertical edge raised by 0.3.
    /// </summary>
    private void AdjustWallExtremes()
    {
        for (int a = 0; a < HORIZONTAL_TILES; a++)
        {
            for (int b = 0; b < VERTICAL_TILES; b++)
            {
                int val = 0;
                if (_allTiles[a, b] == null || _allTiles[a, b].GetComponent<TrackGameWall>() == null) continue; // only place wall edges where there is no space

                if (a != 0 && _allTiles[a - 1, b] != null && _allTiles[a - 1, b].GetComponent<TrackGameWall>() != null)
                {
                    if (_allTiles[a - 1, b].GetComponent<TrackGameWall>().orientationName == "Horizontal" ||
                        _allTiles[a - 1, b].GetComponent<TrackGameWall>().orientationName == "TopLeft" ||
                        _allTiles[a - 1, b].GetComponent<TrackGameWall>().orientationName == "BottomLeft")
                    {
                        val += 8;
                    }
                }
                if (a != HORIZONTAL_TILES - 1 && _allTiles[a + 1, b] != null && _allTiles[a + 1, b].GetComponent<TrackGameWall>() != null)
                {
                    if (_allTiles[a + 1, b].GetComponent<TrackGameWall>().orientationName == "Horizontal" ||
                        _allTiles[a + 1, b].GetComponent<TrackGameWall>().orientationName == "TopRight" ||
                        _allTiles[a + 1, b].GetComponent<TrackGameWall>().orientationName == "BottomRight")
                    {
                        val += 2;
                    }
                }
                if (b != 0 && _allTiles[a, b - 1] != null && _allTiles[a, b - 1].GetComponent<TrackGameWall>() != null)
                {
                    if (_allTiles[a, b - 1].GetComponent<TrackGameWall>().orientationName == "Vertical" ||
                        _allTiles[a, b - 1].GetComponent<TrackGameWall>().orientationName == "TopLeft" ||
                        _allTiles[a, b - 1].GetComponent<TrackGameWall>().orientationName == "TopRight")
                    {
                        val += 1;
                    }
                }
                if (b != VERTICAL_TILES - 1 && _allTiles[a, b + 1] != null && _allTiles[a, b + 1].GetComponent<TrackGameWall>() != null)
                {
                    if (!(_allTiles[a, b + 1].GetComponent<TrackGameWall>().transform.eulerAngles.z == 90))
                    {
                        if (_allTiles[a, b + 1].GetComponent<TrackGameWall>().orientationName == "Vertical" ||
                        _allTiles[a, b + 1].GetComponent<TrackGameWall>().orientationName == "BottomLeft" ||
                        _allTiles[a, b + 1].GetComponent<TrackGameWall>().orientationName == "BottomRight")
                        {
                            val += 4;
                        }
                    }
                }

                switch (val)
                {
                    case 1:
                        var wEdge = Instantiate(wallEdgePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET + WALL_TIP_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge.transform.eulerAngles = new Vector3(0, 0, 180);
                        wEdge.GetComponent<TrackGameWall>().orientationName = "Vertical";
                        // Destroy is deferred to the end of the frame, but the slot is replaced at
                        // once, so later cells in this scan see the edge piece.
                        Destroy(_allTiles[a, b]);
                        _allTiles[a, b] = wEdge;
                        break;
                    case 2:
                        var wEdge2 = Instantiate(wallEdgePrefab, new Vector3(WALL_TIP_OFFSET + firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge2.transform.eulerAngles = new Vector3(0, 0, 90);
                        wEdge2.GetComponent<TrackGameWall>().orientationName = "Horizontal";
                        Destroy(_allTiles[a, b]);
                        _allTiles[a, b] = wEdge2;
                        break;
                    case 4:
                        var wEdge3 = Instantiate(wallEdgePrefab, new Vector3(firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET - WALL_TIP_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge3.transform.eulerAngles = new Vector3(0, 0, 0);
                        wEdge3.GetComponent<TrackGameWall>().orientationName = "Vertical";
                        Destroy(_allTiles[a, b]);
                        _allTiles[a, b] = wEdge3;
                        break;
                    case 8:
                        var wEdge4 = Instantiate(wallEdgePrefab, new Vector3(-1f * WALL_TIP_OFFSET + firstTilePos.x + a * TILE_OFFSET, firstTilePos.y - b * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                        wEdge4.transform.eulerAngles = new Vector3(0, 0, 270);
                        wEdge4.GetComponent<TrackGameWall>().orientationName = "Horizontal";
                        Destroy(_allTiles[a, b]);
                        _allTiles[a, b] = wEdge4;
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Stops the ParticleSystem on each object in _baseTiles that has one, only when _levelID is at
    /// least 5; roads and generated walls are not in that list and are untouched.
    /// </summary>
    private void DisabledTutorialParticles()
    {
        // Stop tile particles from level 5 on
        foreach(GameObject tile in _baseTiles)
        {
            if(_levelID >= 5 && tile.GetComponent<ParticleSystem>() != null)
            {
                tile.GetComponent<ParticleSystem>().Stop();
            }
        }
    }

    /// <summary>
    /// Spawns each teleporter at its cell from the TrackGameManager prefab of its colour and passes
    /// its data to Teleporter.Init, then lets each object look for its partner in the full list.
    /// Teleporters are not written into _allTiles, so GenerateBgObjects does not treat their cells
    /// as occupied.
    /// </summary>
    public void InitTeleporters()
    {
        _teleporterObjects = new List<GameObject>();

        foreach (var tele in _levelTeleporters)
        {
            switch (tele.color)
            {
                case TeleporterColor.Red:
                    var redTele = Instantiate(TrackGameManager.Instance.redTeleporterPrefab, new Vector3(firstTilePos.x + tele.position.x * TILE_OFFSET, firstTilePos.y - tele.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    redTele.GetComponent<Teleporter>().Init(tele);
                    _teleporterObjects.Add(redTele);
                    break;

                case TeleporterColor.Blue:
                    var blueTele = Instantiate(TrackGameManager.Instance.blueTeleporterPrefab, new Vector3(firstTilePos.x + tele.position.x * TILE_OFFSET, firstTilePos.y - tele.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    blueTele.GetComponent<Teleporter>().Init(tele);
                    _teleporterObjects.Add(blueTele);
                    break;

                case TeleporterColor.Green:
                    var greenTele = Instantiate(TrackGameManager.Instance.greenTeleporterPrefab, new Vector3(firstTilePos.x + tele.position.x * TILE_OFFSET, firstTilePos.y - tele.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    greenTele.GetComponent<Teleporter>().Init(tele);
                    _teleporterObjects.Add(greenTele);
                    break;
                case TeleporterColor.Yellow:
                    var yellowTele = Instantiate(TrackGameManager.Instance.yellowTeleporterPrefab, new Vector3(firstTilePos.x + tele.position.x * TILE_OFFSET, firstTilePos.y - tele.position.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                    yellowTele.GetComponent<Teleporter>().Init(tele);
                    _teleporterObjects.Add(yellowTele);
                    break;
                default:
                    break;
            }
        }

        // Survivors are collected in a separate list because removing from _teleporterObjects
        // while enumerating it would throw; every PairTeleporter call receives the same full list,
        // including objects already passed to Destroy earlier in this loop.
        var pairedTeleporters = new List<GameObject>();

        foreach (var teleporter in _teleporterObjects)
        {
            var hasPair = teleporter.GetComponent<Teleporter>().PairTeleporter(_teleporterObjects);
            if (!hasPair)
            {
                Destroy(teleporter);
            }
            else
            {
                pairedTeleporters.Add(teleporter);
            }
        }

        // From here on _teleporterObjects only holds paired teleporters.
        _teleporterObjects = pairedTeleporters;
    }

    /// <summary>
    /// Creates one switch and one gate per entry, each at its own cell. The entry's
    /// gateLocationOnTile picks the gate prefab: the enum's default value or Bottom gives the
    /// horizontal gate, any other value the vertical one. Gate.Init receives half a tile, 1.79 / 2
    /// = 0.895 world units.
    /// </summary>
    public void InitSwitchGates()
    {
        _gates = new List<GameObject>();
        _switches = new List<GameObject>();

        foreach (var switchGate in _switchGates)
        {
            GameObject gate;
            GameObject swit;

            // Only the very first entry sees an empty _gates list and uses the standard prefabs;
            // every later entry uses the green ones.
            if (_gates.Count > 0)
            {
                swit = Instantiate(TrackGameManager.Instance.switchGreenPrefab, new Vector3(firstTilePos.x + switchGate.switchPosition.x * TILE_OFFSET, firstTilePos.y - switchGate.switchPosition.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                if (switchGate.gateLocationOnTile == default(GateOrientation) || switchGate.gateLocationOnTile == GateOrientation.Bottom)
                {
                    gate = Instantiate(TrackGameManager.Instance.gateGreenHorizPrefab, new Vector3(firstTilePos.x + switchGate.gatePosition.x * TILE_OFFSET, firstTilePos.y - switchGate.gatePosition.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                }
                else
                {
                    gate = Instantiate(TrackGameManager.Instance.gateGreenvertPrefab, new Vector3(firstTilePos.x + switchGate.gatePosition.x * TILE_OFFSET, firstTilePos.y - switchGate.gatePosition.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                }
            }
            else
            {
                swit = Instantiate(TrackGameManager.Instance.switchPrefab, new Vector3(firstTilePos.x + switchGate.switchPosition.x * TILE_OFFSET, firstTilePos.y - switchGate.switchPosition.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                if (switchGate.gateLocationOnTile == default(GateOrientation) || switchGate.gateLocationOnTile == GateOrientation.Bottom)
                {
                    gate = Instantiate(TrackGameManager.Instance.gateHorizPrefab, new Vector3(firstTilePos.x + switchGate.gatePosition.x * TILE_OFFSET, firstTilePos.y - switchGate.gatePosition.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                }
                else
                {
                    gate = Instantiate(TrackGameManager.Instance.gatevertPrefab, new Vector3(firstTilePos.x + switchGate.gatePosition.x * TILE_OFFSET, firstTilePos.y - switchGate.gatePosition.y * TILE_OFFSET, 0), Quaternion.identity, gameObject.transform);
                }
            }

            // The switch is given its gate before the gate itself is initialised.
            swit.GetComponent<Switch>().Init(gate);

            gate.GetComponent<Gate>().Init(switchGate, TILE_OFFSET / 2);
            _gates.Add(gate);
            _switches.Add(swit);

            // The cell at the gate position must hold an object, or reading its transform throws.
            // SetParent keeps world position by default, so the switch stays at its own cell while
            // moving under that object, which then has a child that GenerateBgObjects treats as a
            // special tile.
            swit.transform.SetParent(_allTiles[(int)switchGate.gatePosition.x, (int)switchGate.gatePosition.y].transform); //This will help on reseting the tiles in the right layer


        }
    }

    /// <summary>
    /// Always starts arrowGuides empty. With a background prefab it hides the manager's level
    /// select background, instantiates the prefab at the world origin under this level and collects
    /// each child from GetChildren whose name contains "Guide", a case-sensitive match.
    /// </summary>
    public void InitBackground()
    {

        arrowGuides = new List<GameObject>();

        if (backgroundPrefab != null)
        {
            TrackGameManager.Instance.LevelSelectBackground.SetActive(false);

            GameObject levelBg = Instantiate(backgroundPrefab, new Vector3(0,0,0), Quaternion.identity, gameObject.transform);
            foreach (Transform fx in levelBg.transform.GetChildren())
            {
                if (fx.gameObject.name.Contains("Guide"))
                    arrowGuides.Add(fx.gameObject);
            }
        }
    }

    /// <summary>
    /// Closes every gate and resets every switch built by InitSwitchGates; both lists are created
    /// there, so Init has to have run first.
    /// </summary>
    public void ResetGates()
    {
        foreach (var gate in _gates)
        {
            gate.GetComponent<Gate>().Close();
        }

        foreach (var swit in _switches)
        {
            swit.GetComponent<Switch>().Reset();
        }
    }

    /// <summary>
    /// Scatters random decorations over empty and wall cells. For each such cell it counts the
    /// non-wall objects in the surrounding 3 by 3 window, clipped at the grid border, and skips the
    /// cell if any of them is a start or end tile or has a child, or if a start tile sits two cells
    /// to the right. The more track around a cell, the lower its chance of a decoration.
    /// </summary>
    protected void GenerateBgObjects()
    {
        for (int x = 0; x < HORIZONTAL_TILES; x++)
        {
            for (int y = 0; y < VERTICAL_TILES; y++)
            {
                if (_allTiles[x, y] == null || _allTiles[x, y].GetComponent<TrackGameWall>() != null)
                {
                    var startX = Mathf.Max(x - 1, 0);
                    var endX = Mathf.Min(x + 1, HORIZONTAL_TILES - 1);
                    var startY = Mathf.Max(y - 1, 0);
                    var endY = Mathf.Min(y + 1, VERTICAL_TILES - 1);

                    // The cell itself is empty or a wall, so it never counts and neighborCount
                    // ranges from 0 to 8. Decorations stored earlier in empty cells are non-wall
                    // objects, so they count for cells scanned later.
                    var neighborCount = 0;
                    bool hasSpecialTile = false;
                    for (int ca = startX; ca <= endX; ca++)
                    {
                        for (int cb = startY; cb <= endY; cb++)
                        {
                            if (_allTiles[ca, cb] != null && _allTiles[ca, cb].GetComponent<TrackGameWall>() == null)
                            {
                                if (_allTiles[ca, cb].GetComponent<TrackGameTile>() != null)
                                {
                                    if (_allTiles[ca, cb].GetComponent<TrackGameTile>().gridInfos.type == TileType.StartTile ||
                                        _allTiles[ca, cb].GetComponent<TrackGameTile>().gridInfos.type == TileType.EndTile ||
                                        _allTiles[ca, cb].transform.GetChildren().Length > 0)
                                    {
                                        hasSpecialTile = true;
                                    }
                                }
                                neighborCount++;
                            }
                        }
                    }

                    if (x + 2 < HORIZONTAL_TILES)
                    {
                        if (_allTiles[x + 2, y] != null && _allTiles[x + 2, y].GetComponent<TrackGameTile>() != null && _allTiles[x + 2, y].GetComponent<TrackGameTile>().gridInfos.type == TileType.StartTile)
                        {
                            hasSpecialTile = true;
                        }
                    }

                    if (hasSpecialTile) continue;

                    // Random.Range with ints excludes the maximum, so result is 0 to 99 and a
                    // decoration appears only when it exceeds prob. With no neighbours prob is 80
                    // and results 81 to 99 give 19 chances in 100; three neighbours give prob 92
                    // and 7 in 100; five or more give prob 100 or more, so never. The bgSprites
                    // count check also keeps GetRandomBgElement from indexing an empty list.
                    int prob = 80 + neighborCount * 4;
                    int result = UnityEngine.Random.Range(0, 100);
                    if (result > prob && bgSprites.Count > 0)
                    {
                        var obj = GetRandomBgElement(bgSprites);
                        obj.transform.position = new Vector3(firstTilePos.x + x * TILE_OFFSET, firstTilePos.y - y * TILE_OFFSET, 0);
                        // In an empty cell the decoration takes the grid slot and hangs under the
                        // level; on a wall it becomes the wall's child and the slot keeps the
                        // wall.
                        if (_allTiles[x, y] == null)
                        {
                            _allTiles[x, y] = obj;
                            obj.transform.SetParent(this.transform);
                        }
                        else
                        {
                            obj.transform.SetParent(_allTiles[x, y].transform);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates a new scene object at the origin with a SpriteRenderer showing a uniformly chosen
    /// sprite and named after it; the caller positions and parents it. Sprites named with "Tree"
    /// but not "Ice" are scaled to 0.4 and those with "Cone" to 0.6, and a name with both ends at
    /// 0.6 because the cone check runs last. The list must not be empty.
    /// </summary>
    protected GameObject GetRandomBgElement(List<Sprite> spriteList)
    {
        var rand = UnityEngine.Random.Range(0, spriteList.Count);
        Debug.Log(rand);
        var go = new GameObject();
        go.AddComponent<SpriteRenderer>();
        go.GetComponent<SpriteRenderer>().sprite = spriteList[rand];
        go.name = go.GetComponent<SpriteRenderer>().sprite.name;
        if (spriteList[rand].name.Contains("Tree") && !spriteList[rand].name.Contains("Ice"))
        {
            go.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        }
        if (spriteList[rand].name.Contains("Cone"))
        {
            go.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
        }
        return go;
    }

    /// <summary>
    /// Re-enables the CircleCollider2D on each paired teleporter, so each teleporter prefab must
    /// carry one and InitTeleporters must have run.
    /// </summary>
    public void ResetTeleporters()
    {
        foreach (var tele in _teleporterObjects)
        {
            tele.GetComponent<CircleCollider2D>().enabled = true;
        }
    }
}
