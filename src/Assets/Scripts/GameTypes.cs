/*
 * Shared track-mode data types: enums for arrow directions, gate sides and turn direction, race
 * object kinds and sides, and teleporter colors. Three serializable structs pair Vector2 grid
 * positions with those enums so Unity can store and edit them in the inspector.
 */
using UnityEngine;

public enum ArrowDirection
{
	Up = 0,
	Right = 1,
	Down = 2,
	Left = 3
}

public enum GateOrientation
{
	Top = 0,
	Left = 90,
	Bottom = 180,
	Right = 270
}

public enum GateRotation
{
	Clockwise = 0,
	CounterClockwise = 1
}

public enum RaceObjectOrientation
{
	Top = 0,
	Left = 90,
	Bottom = 180,
	Right = 270
}

public enum RaceObjectType
{
	Obstacle = 0,
	Boost = 1,
	Stain = 2
}

public enum TeleporterColor
{
	Red = 0,
	Blue = 1,
	Green = 2,
	Yellow = 3
}

[System.Serializable]
public struct KeyHalfObject
{
	public Vector2 gridPosition;
	public RaceObjectType type;
	public RaceObjectOrientation tileLocation;
	public RaceObjectOrientation direction;
}

[System.Serializable]
public struct KeySwitchGate
{
	public Vector2 switchPosition;
	public Vector2 gatePosition;
	public Vector2 openingMovement;
	public GateOrientation gateLocationOnTile;
}

[System.Serializable]
public struct KeyTrackTeleporter
{
	public Vector2 position;
	public TeleporterColor color;
}
