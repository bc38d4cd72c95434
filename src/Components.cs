/*
 * Data the game's systems keep on entities: health with its timers and sounds, damage, a kill
 * countdown, what a death plays, spawns and scores, movement, an enemy's previous cell, camera
 * following, and one-bit body categories for collision filters. The two buffers list the other
 * entities met this frame, by contact or by trigger.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;

public struct CollisionBuffer : IBufferElementData
{
    public Entity entity;
}

public struct TriggerBuffer : IBufferElementData
{
    public Entity entity;
}

public struct Health : IComponentData
{
    public float value, invincibleTimer, killTimer;
    public FixedString64 damageSfx, deathSfx;
}

public struct Damage : IComponentData
{
    public float value;
}

public struct Kill : IComponentData
{
    public float timer;
}

public struct OnKill : IComponentData
{
    public FixedString64 sfxName;
    public Entity spawnPrefab;
    public int pointValue;
}

public struct Movable : IComponentData
{
    public float3 direction;
    public float speed;
}

public struct Enemy : IComponentData
{
    public float3 previousCell;
}

public struct Player : IComponentData { }

public struct PowerPill : IComponentData { }

public struct Follow : IComponentData
{
    public Entity target;
    public float distance;
    public float3 offset;
    public bool freezeXPos, freezeYPos, freezeZPos, freezeRot;
    public float speedMove;
}

public enum CollideCategory : uint
{
    Player = 1 << 0,
    Enemy = 1 << 1,
    Wall = 1 << 2
}
