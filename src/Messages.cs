/*
 * Plain message structs, each opening with a byte type field, carrying positions, rotations, seeds
 * and spawn data built on Unity's Vector3 and Quaternion.
 */
using UnityEngine;

public struct PositionUpdate
{
  public byte type;
  public Vector3 pos;
  public Quaternion rot;
}

public struct PlayerDied
{
  public byte type;
}


public struct PlantedBomb
{
  public byte type;
  public Vector3 pos;
  public float mag;
}

public struct RandomSync
{
  public byte type;
  public int randseed;
}

public struct PlayerSpawned
{
  public byte type;
  public Vector3 pos;
  public Quaternion rot;
  public byte characterType;

}

public struct SpawnBlock
{
  public byte type;
  public byte powerUp;
  /// <summary>
  /// Only x and z are carried here, with no height value.
  /// </summary>
  public float x;
  public float z;
}
