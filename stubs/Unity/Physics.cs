// Stand-in for the engine's Unity.Physics: each body is a box of Size centred on its Translation.
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics
{
    public struct CollisionFilter
    {
        public uint BelongsTo, CollidesWith;
        public int GroupIndex;

        /// <summary>
        /// GroupIndex is ignored here; in Unity a shared positive group always meets and a shared
        /// negative group never does.
        /// </summary>
        internal bool Meets(CollisionFilter other) => (BelongsTo & other.CollidesWith) != 0 && (other.BelongsTo & CollidesWith) != 0;
    }

    public struct PhysicsCollider : IComponentData
    {
        public float3 Size;
        public CollisionFilter Filter;
        public bool IsTrigger;
    }

    public struct PhysicsVelocity : IComponentData { public float3 Linear; }

    public struct RaycastInput
    {
        public float3 Start, End;
        public CollisionFilter Filter;
    }

    public struct CollisionEvent { public Entity EntityA, EntityB; }

    public struct TriggerEvent { public Entity EntityA, EntityB; }

    public interface ICollisionEventsJob { void Execute(CollisionEvent collisionEvent); }

    public interface ITriggerEventsJob { void Execute(TriggerEvent triggerEvent); }

    public class Simulation
    {
        internal List<CollisionEvent> collisions = new();
        internal List<TriggerEvent> triggers = new();
    }

    public static class EventsJobs
    {
        public static JobHandle Schedule(this ICollisionEventsJob job, Simulation simulation, ref PhysicsWorld world, JobHandle dependency) { simulation.collisions.ForEach(job.Execute); return dependency; }
        public static JobHandle Schedule(this ITriggerEventsJob job, Simulation simulation, ref PhysicsWorld world, JobHandle dependency) { simulation.triggers.ForEach(job.Execute); return dependency; }
    }

    public struct PhysicsWorld
    {
        internal List<(Entity entity, float3 position, PhysicsCollider collider)> bodies;

        public bool CastRay(RaycastInput input) => bodies.Any(body =>
        {
            float enter = 0, leave = 1;
            for (int i = 0; i < 3; i++)
            {
                float start = input.Start[i], length = input.End[i] - start, half = body.collider.Size[i] / 2;
                float a = (body.position[i] - half - start) / length, b = (body.position[i] + half - start) / length;
                enter = Math.Max(enter, Math.Min(a, b));
                leave = Math.Min(leave, Math.Max(a, b));
            }
            return input.Filter.Meets(body.collider.Filter) && enter > 0 && enter <= leave;
        });
    }
}

namespace Unity.Physics.Systems
{
    public class BuildPhysicsWorld : SystemBase
    {
        public PhysicsWorld PhysicsWorld = new() { bodies = new() };

        protected override void OnUpdate()
        {
            var bodies = PhysicsWorld.bodies = new();
            Entities.ForEach((Entity entity, in Translation translation, in PhysicsCollider collider) => bodies.Add((entity, translation.Value, collider))).Run();
        }
    }

    public class StepPhysicsWorld : SystemBase
    {
        public Simulation Simulation = new();

        protected override void OnUpdate()
        {
            var bodies = World.GetOrCreateSystem<BuildPhysicsWorld>().PhysicsWorld.bodies;
            Simulation = new();
            for (int i = 0; i < bodies.Count; i++)
            {
                for (int j = i + 1; j < bodies.Count; j++)
                {
                    var (a, b) = (bodies[i], bodies[j]);
                    bool overlap = Enumerable.Range(0, 3).All(k => Math.Abs(a.position[k] - b.position[k]) * 2 < a.collider.Size[k] + b.collider.Size[k]);
                    if (!overlap || !a.collider.Filter.Meets(b.collider.Filter)) continue;
                    // Every overlapping pair whose filters meet raises an event, while Unity
                    // raises them only for bodies whose material asks for collision or trigger
                    // events.
                    if (a.collider.IsTrigger || b.collider.IsTrigger) Simulation.triggers.Add(new() { EntityA = a.entity, EntityB = b.entity });
                    else Simulation.collisions.Add(new() { EntityA = a.entity, EntityB = b.entity });
                }
            }
            var dt = Time.DeltaTime;
            Entities.ForEach((ref Translation translation, in PhysicsVelocity velocity) => { translation.Value = translation.Value + velocity.Linear * dt; }).Run();
        }
    }
}
