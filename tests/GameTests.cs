/*
 * Steps the game's systems on a few hand-placed entities and asserts on their components,
 * GameManager's counters and the printed sound lines. xUnit builds a new GameTests for each test,
 * so every test gets its own World, fresh GameManager and AudioManager instances and an empty
 * sounds writer.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using Xunit;

// One test a job, through the game's systems in the example's World, at 0.1 s a frame.
public class GameTests
{
    readonly World world = Scene.CreateWorld();
    readonly StringWriter sounds = new();
    EntityManager em => world.EntityManager;

    /// <summary>
    /// AudioSource prints a "sound: name" line per clip, so a test compares the trimmed captured
    /// text with the sounds it expects.
    /// </summary>
    public GameTests() => Console.SetOut(sounds);

    void Frames(int count)
    {
        for (int i = 0; i < count; i++) world.Update();
    }

    T Get<T>(Entity entity) where T : struct => em.GetComponentData<T>(entity);

    [Fact]
    public void Contacts()
    {
        var a = em.Make(0, 0, CollideCategory.Player);
        // b overlaps a (1 < 1.6) and the trigger wall (1 < 1.8 on x and z); only b gets buffers,
        // and the second frame expects them emptied once b has no collider.
        var b = em.Make(0.5f, 0, CollideCategory.Enemy);
        var trigger = em.Make(0, 0.5f, CollideCategory.Wall);
        em.AddComponentData(trigger, Get<PhysicsCollider>(trigger) with { IsTrigger = true });
        var (collisions, triggers) = (em.AddBuffer<CollisionBuffer>(b), em.AddBuffer<TriggerBuffer>(b));
        Frames(1);
        Assert.Equal((a, trigger), (Assert.Single(collisions).entity, Assert.Single(triggers).entity));
        em.RemoveComponent<PhysicsCollider>(b);
        Frames(1);
        Assert.Equal((0, 0), (collisions.Count, triggers.Count));
    }

    [Fact]
    public void Damage()
    {
        var hurt = em.Make(0, 0, CollideCategory.Player, new Health { value = 10, damageSfx = "hit" });
        em.Make(0.5f, 0, CollideCategory.Enemy, new Damage { value = 3 });
        Frames(5);
        // One hit lands in the first 5 frames (10 - 3 = 7, one sound) and only one more by frame
        // 12 (7 - 3 = 4), though the bodies overlap every frame.
        Assert.Equal((7f, "sound: hit"), (Get<Health>(hurt).value, sounds.ToString().Trim()));
        Frames(7);
        Assert.Equal(4, Get<Health>(hurt).value);
    }

    [Fact]
    public void Death()
    {
        var dead = em.Make(0, 0, 0, new Health { killTimer = 5, deathSfx = "down" });
        Frames(3);
        // 4.7 is the 5 s kill timer less three 0.1 s frames; rounding absorbs float error.
        Assert.Equal((4.7, "sound: down"), (Math.Round(Get<Kill>(dead).timer, 3), sounds.ToString().Trim()));
    }

    [Fact]
    public void Kill()
    {
        var prefab = em.Make(0, 0, 0, new Prefab(), new OnKill());
        em.Make(3, 0, 0, new Kill(), new OnKill { sfxName = "pop", pointValue = 10, spawnPrefab = prefab });
        em.Make(5, 0, 0, new Kill(), new OnKill { spawnPrefab = em.Make(0, 0, 0, new Prefab()) });
        Frames(1);
        var left = world.GetOrCreateSystem<DamageSystem>().GetEntityQuery(ComponentType.ReadOnly<Translation>()).ToEntityArray(Allocator.Temp);
        // Both templates sit at x 0 and queries skip them, so the one entity expected is at x 3,
        // where the first killed entity stood; the nameless second OnKill adds no sound.
        Assert.Equal(3, Get<Translation>(Assert.Single(left)).Value.x);
        Assert.Equal((10, "sound: pop"), (GameManager.instance.points, sounds.ToString().Trim()));
    }

    [Fact]
    public void EnemyWandering()
    {
        foreach (var (x, z) in new[] { (0, 1), (1, 0), (10, 11), (11, 10), (9, 10) }) em.Make(x, z, CollideCategory.Wall);
        var turning = em.Make(0, 0, 0, new Enemy(), new Movable { direction = new float3(0, 0, 1), speed = 2 }, new PhysicsVelocity());
        var deadEnd = em.Make(10, 10, 0, new Enemy(), new Movable { direction = new float3(0, 0, 1) });
        Frames(2);
        // One frame at speed 2 heading -x: the first frame's step moves nothing, as velocity
        // starts at zero and MovableSystem runs after StepPhysicsWorld.
        Assert.Equal(-0.2, Get<Translation>(turning).Value.x, 3);
        Assert.Equal(new float3(0, 0, -1), Get<Movable>(deadEnd).direction);
    }

    [Fact]
    public void Follow()
    {
        // A quarter turn about y, which math.mul maps +z to +x with, so the target faces +x.
        var quarterTurn = new quaternion(0, MathF.Sqrt(0.5f), 0, MathF.Sqrt(0.5f));
        var target = em.Make(0, 0, 0, new Translation { Value = new float3(10, 2, 0) }, new Rotation { Value = quarterTurn });
        var follower = em.Make(0, 0, 0, new Follow { target = target, distance = 5, freezeYPos = true, speedMove = 5 });
        var idle = em.Make(0, 0, 0, new Follow { target = em.Make(5, 5, 0), speedMove = 5 });
        em.RemoveComponent<Rotation>(Get<Follow>(idle).target);
        Frames(1);
        var (p, q) = (Get<Translation>(follower).Value, Get<Rotation>(follower).Value.value);
        Assert.Equal((2.5, 0, 0, 1), (Math.Round(p.x, 3), p.y, Math.Round(p.z, 3), Math.Round(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w, 3)));
        Assert.Equal(new float3(0, 0, 0), Get<Translation>(idle).Value);
    }

    [Fact]
    public void PowerPill()
    {
        var pill = em.Make(0, 0, 0, new PowerPill(), new PhysicsVelocity());
        var dying = em.Make(0, 0, 0, new PowerPill(), new Kill { timer = 9 });
        Frames(1);
        // A pill without Kill loses PowerPill and PhysicsVelocity in one frame; one with Kill
        // keeps PowerPill.
        Assert.Equal((false, false, true), (em.HasComponent<PowerPill>(pill), em.HasComponent<PhysicsVelocity>(pill), em.HasComponent<PowerPill>(dying)));
    }

    [Fact]
    public void PlayerCaught()
    {
        var player = em.Make(0, 0, 0, new Player(), new Kill { timer = 9 }, new Movable(), new PhysicsVelocity());
        var chaser = em.Make(5, 5, 0, new Enemy(), new OnKill(), new Movable(), new PhysicsVelocity());
        Frames(1);
        // A player with Kill costs one life and hands the chaser an equal Kill; both lose Movable,
        // PhysicsVelocity and OnKill.
        Assert.Equal((2, Get<Kill>(player)), (GameManager.instance.lives, Get<Kill>(chaser)));
        Assert.DoesNotContain(true, new[] { player, chaser }.Select(e => em.HasComponent<Movable>(e) || em.HasComponent<PhysicsVelocity>(e) || em.HasComponent<OnKill>(e)));
        GameManager.instance.lives = 0;
        var other = em.Make(0, 0, 0, new Player());
        em.AddComponentData(player, new PhysicsVelocity());
        Frames(1);
        // With lives at 0 and the caught player given a velocity again, both players, even the new
        // one without Kill, are expected gone.
        Assert.False(em.Exists(player) || em.Exists(other));
    }
}
