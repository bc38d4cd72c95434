// The start: it plays the engine's part on a small maze and runs frames of 0.1 s.
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using UnityEngine;

var world = Scene.CreateWorld();
var em = world.EntityManager;
// Row index is z and column is x; each '#' becomes a 1-unit wall, leaving open the cells (1, 3),
// (7, 3), (7, 1) and (5, 5) used below.
string[] maze = { "#########", "#.......#", "#.#.#.#.#", "#.......#", "#.#.#.#.#", "#.......#", "#########" };
for (int z = 0; z < maze.Length; z++)
    for (int x = 0; x < maze[z].Length; x++)
        if (maze[z][x] == '#') em.Make(x, z, CollideCategory.Wall);

// Each entity given this struct gets its own copy, since it is boxed into the params array.
var velocity = new PhysicsVelocity();
var east = new Movable { direction = new float3(1, 0, 0), speed = 1 };
var west = new Movable { direction = new float3(-1, 0, 0), speed = 2.5f };
var prey = new Health { value = 1, killTimer = 0.3f, damageSfx = "hit", deathSfx = "down" };
// Queries and ForEach skip Prefab entities, so this template at wall cell (0, 0) never collides;
// the player's OnKill names it as what to spawn.
var newPlayer = em.Make(0, 0, CollideCategory.Player, new Prefab(), new Player(), new OnKill(), east, velocity);
var player = em.Make(1, 3, CollideCategory.Player, new Player(), east, velocity, new Damage { value = 1 },
    new Health { value = 1, killTimer = 0.5f, damageSfx = "ouch", deathSfx = "caught" }, new OnKill { sfxName = "respawn", spawnPrefab = newPlayer });
var newEnemy = em.Make(0, 0, CollideCategory.Enemy, new Prefab(), new Enemy(), west with { direction = new float3(0, 0, 1) }, velocity, prey);
var reward = new OnKill { sfxName = "pop", pointValue = 100, spawnPrefab = newEnemy };
// Added only after the template exists because the reward names it; every enemy spawned from the
// template then carries an OnKill spawning the same template.
em.AddComponentData(newEnemy, reward);
em.Make(7, 3, CollideCategory.Enemy, new Enemy { previousCell = new float3(7, 0, 3) }, west, velocity, prey, reward);
em.Make(7, 1, CollideCategory.Enemy, new Enemy { previousCell = new float3(7, 0, 1) }, west, velocity, new Damage { value = 1 });
var camera = em.Make(1, 3, 0, new Follow { target = player, distance = 3, offset = new float3(0, 4, 0), speedMove = 2 });
var pill = em.Make(5, 5, 0, new PowerPill(), velocity);

for (int frame = 1; frame <= 56; frame++)
{
    world.Update();
    if (frame == 1) Console.WriteLine($"power pill: PowerPill {em.HasComponent<PowerPill>(pill)}, velocity {em.HasComponent<PhysicsVelocity>(pill)}");
    // Frames 4, 8, ..., 56 print: fourteen reports over 5.6 s.
    if (frame % 4 > 0) continue;
    Console.WriteLine($"frame {frame}: lives {GameManager.instance.lives}, points {GameManager.instance.points}, camera {em.GetComponentData<Translation>(camera).Value}");
    Show<Player>("player");
    Show<Enemy>("enemy");
}

void Show<T>(string name)
{
    foreach (var e in world.GetOrCreateSystem<GameStateSystem>().GetEntityQuery(ComponentType.ReadOnly<T>()).ToEntityArray(Allocator.Temp))
        Console.WriteLine($"  {name} {e.Index} at {em.GetComponentData<Translation>(e).Value}, " + (em.HasComponent<Movable>(e) ? $"heading {em.GetComponentData<Movable>(e).direction}" : "stopped"));
}

// What the engine does before the first frame; the tests share it.
public static class Scene
{
    /// <summary>
    /// Systems run in creation order, and StepPhysicsWorld moves bodies before MovableSystem sets
    /// velocity, so a velocity set in one frame first moves its entity in the next.
    /// </summary>
    public static World CreateWorld()
    {
        // AddComponent calls Awake, which sets the static instance, so each new world restarts
        // GameManager at 3 lives and 0 points.
        new GameObject("GameManager").AddComponent<GameManager>();
        var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
        audio.source = new GameObject("AudioManager").AddComponent<AudioSource>();
        audio.clips = "hit down pop ouch caught respawn".Split(' ').Select(name => AudioClip.Create(name, 1, 1, 44100, false)).ToArray();
        var world = new World("Maze");
        world.GetOrCreateSystem<BuildPhysicsWorld>();
        world.GetOrCreateSystem<StepPhysicsWorld>();
        world.GetOrCreateSystem<CollisionSystem>();
        world.GetOrCreateSystem<DamageSystem>();
        world.GetOrCreateSystem<EnemySystem>();
        world.GetOrCreateSystem<MovableSystem>();
        world.GetOrCreateSystem<FollowSystem>();
        world.GetOrCreateSystem<GameStateSystem>();
        world.SetTime(new TimeData(0, 0.1f));
        return world;
    }

    // A body other than 0 is a box that meets every other one. Health brings a CollisionBuffer.
    public static Entity Make(this EntityManager em, float x, float z, CollideCategory body, params object[] components)
    {
        var entity = em.CreateEntity();
        em.AddComponentData(entity, new Translation { Value = new float3(x, 0, z) });
        em.AddComponentData(entity, new Rotation { Value = quaternion.identity });
        // Bodies overlap when twice the centre gap is under the summed sizes: a mover at (1, 3)
        // and the wall at (0, 3) give 2 < 1.8, false, so movers centred in open cells touch no
        // wall.
        var size = body == CollideCategory.Wall ? 1 : 0.8f;
        if (body != 0) em.AddComponentData(entity, new PhysicsCollider { Size = new float3(size, size, size), Filter = new() { BelongsTo = (uint)body, CollidesWith = ~0u } });
        // dynamic binds AddComponentData to each component's runtime type; a later component of a
        // type replaces the one set above, as the Follow test's Translation does.
        foreach (var component in components) em.AddComponentData(entity, (dynamic)component);
        if (em.HasComponent<Health>(entity)) em.AddBuffer<CollisionBuffer>(entity);
        return entity;
    }
}
