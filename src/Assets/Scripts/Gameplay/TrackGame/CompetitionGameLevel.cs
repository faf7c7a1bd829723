/*
 * A race level on a larger grid. It sets the grid geometry before base.Init(), and afterwards it
 * places boosts, stains and half-tile obstacles from raceObjects and grants 15 arrows of each
 * direction. It also speeds up the AI car by AI_SPEED. Each race object is placed at its tile
 * centre and then shifted toward one side of the tile by HalfTileObject.Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class CompetitionGameLevel : TrackGameLevel
{
    public List<ArrowDirection> aiDirections;
    public List<KeyHalfObject> raceObjects;
    public GameObject halfObstacleHorizPrefab;
    public GameObject halfObstacleVertPrefab;
    public GameObject boostPrefab;
    public GameObject stainPrefab;
    public float AI_SPEED = 1.05f;

	public override void Init()
	{
		// The grid origin, size and spacing are assigned before base.Init() runs so they are in
		// place during it.
		firstTilePos = new Vector3(-11f, 6.5f, 0f);
		HORIZONTAL_TILES = 20;
		VERTICAL_TILES = 16;
		// This scales the current value rather than setting it, so each extra Init call compounds
		// the spacing by another 1.5.
		TILE_OFFSET *= 1.5f;
		base.Init();

        InitRaceObjects();

		// The counts are set after base.Init(), so they override any counts assigned during it.
		_availableDownArrows = 15;
		_availableLeftArrows = 15;
		_availableUpArrows = 15;
		_availableRightArrows = 15;

		// This multiplies the AI car's current factor, so the default 1.05 makes it 5% faster than
		// before Init.
		TrackGameManager.Instance._aiCar.VELOCITY_FACTOR *= AI_SPEED;
	}

    private void InitRaceObjects()
    {
        foreach (KeyHalfObject obj in raceObjects)
        {
            switch (obj.type)
            {
                case RaceObjectType.Boost:
                    // A tile centre is the origin plus the grid position times spacing, with y
                    // subtracted because rows grow downward. With spacing T, cell (2,3) sits at
                    // (-11 + 2T, 6.5 - 3T).
                    GameObject boost = Instantiate(boostPrefab, new Vector3(
                        firstTilePos.x + (obj.gridPosition.x * TILE_OFFSET),
                        firstTilePos.y - (obj.gridPosition.y * TILE_OFFSET), 0), Quaternion.identity, this.gameObject.transform);
                    // The edge offset differs by type: boosts move T/5 from the centre, while
                    // stains and both obstacle kinds move T/4.
                    boost.GetComponent<HalfTileObject>().Init(obj, (TILE_OFFSET/5));
                    break;

                case RaceObjectType.Stain:
                    GameObject stain = Instantiate(stainPrefab, new Vector3(
                        firstTilePos.x + (obj.gridPosition.x * TILE_OFFSET), firstTilePos.y - (obj.gridPosition.y * TILE_OFFSET), 0), Quaternion.identity, this.gameObject.transform);
                    stain.GetComponent<HalfTileObject>().Init(obj, (TILE_OFFSET/4));
                    break;
                    
                case RaceObjectType.Obstacle:
                    switch(obj.tileLocation)
                    {
                        // Side obstacles use the vertical prefab, and top or bottom obstacles use
                        // the horizontal one, so neither is rotated in HalfTileObject.Init.
                        case RaceObjectOrientation.Left:
                        case RaceObjectOrientation.Right:
                            GameObject halfVerticalObstacle = Instantiate(halfObstacleVertPrefab, new Vector3(
                                firstTilePos.x + (obj.gridPosition.x * TILE_OFFSET), 
                                firstTilePos.y - (obj.gridPosition.y * TILE_OFFSET), 0), Quaternion.identity, this.gameObject.transform);
                            halfVerticalObstacle.GetComponent<HalfTileObject>().Init(obj, ((TILE_OFFSET/2) / 2));
                            break;
                        case RaceObjectOrientation.Top:
                        case RaceObjectOrientation.Bottom:
                            GameObject halfHorizontalObstacle = Instantiate(halfObstacleHorizPrefab, new Vector3(
                                firstTilePos.x + (obj.gridPosition.x * TILE_OFFSET),
                                firstTilePos.y - (obj.gridPosition.y * TILE_OFFSET), 0), Quaternion.identity, this.gameObject.transform);
                            halfHorizontalObstacle.GetComponent<HalfTileObject>().Init(obj, ((TILE_OFFSET/2) / 2));
                            break;
                    }
                    break;
            }
        }
    }
}
