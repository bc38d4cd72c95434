/*
 * Keeps a per-entity list of the entities it touched in the latest physics events. Each frame it
 * first empties every CollisionBuffer and TriggerBuffer on the main thread, then schedules two
 * event jobs against the physics simulation. The jobs append the other entity to each
 * participant's buffer. The trigger job is chained after the collision job through Dependency, so
 * the two never run at the same time.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Physics.Systems;
using Unity.Physics;

// Each of these is responsible for writing collisions/triggers in a particular manner.
public class CollisionSystem : SystemBase
{
    protected override void OnUpdate()
    {
        // Clearing has to finish before the jobs append; otherwise entries from earlier frames
        // would pile up. Run executes this synchronously on the main thread.
        Entities
            .WithAll<CollisionBuffer>()
            .ForEach((DynamicBuffer<CollisionBuffer> collisions) =>
            {
                collisions.Clear();
            }).WithBurst().Run();

        Entities
            .WithAll<TriggerBuffer>()
            .ForEach((DynamicBuffer<TriggerBuffer> triggers) =>
            {
                triggers.Clear();
            }).WithBurst().Run();

        var stepPhysicsWorld = World.GetOrCreateSystem<StepPhysicsWorld>();
        var buildPhysicsWorld = World.GetOrCreateSystem<BuildPhysicsWorld>();

        // Passing false requests write access, which the jobs need to add entries.
        Dependency = new CollisionSystemJob
        {
            collisions = GetBufferFromEntity<CollisionBuffer>(false)
        }.Schedule(stepPhysicsWorld.Simulation, ref buildPhysicsWorld.PhysicsWorld, Dependency);

        Dependency = new TriggerSystemJob
        {
            triggers = GetBufferFromEntity<TriggerBuffer>(false)
        }.Schedule(stepPhysicsWorld.Simulation, ref buildPhysicsWorld.PhysicsWorld, Dependency);
    }

    struct CollisionSystemJob : ICollisionEventsJob
    {
        public BufferFromEntity<CollisionBuffer> collisions;

        /// <summary>
        /// Each event is recorded for both entities, and only for those that own a buffer. For
        /// example, an event between A (with a buffer) and B (without one) adds only B to A's
        /// buffer.
        /// </summary>
        public void Execute(CollisionEvent collisionEvent)
        {
            if(collisions.HasComponent(collisionEvent.EntityA)) 
            {
                collisions[collisionEvent.EntityA].Add(new CollisionBuffer {entity = collisionEvent.EntityB});
            }
            
            if (collisions.HasComponent(collisionEvent.EntityB))
            {
                collisions[collisionEvent.EntityB].Add(new CollisionBuffer {entity = collisionEvent.EntityA});
            }
        }
    }

    struct TriggerSystemJob : ITriggerEventsJob
    {
        public BufferFromEntity<TriggerBuffer> triggers;

        public void Execute(TriggerEvent triggerEvent)
        {
            if (triggers.HasComponent(triggerEvent.EntityA))
            {
                triggers[triggerEvent.EntityA].Add(new TriggerBuffer {entity = triggerEvent.EntityB});
            }

            if (triggers.HasComponent(triggerEvent.EntityB))
            {
                triggers[triggerEvent.EntityB].Add(new TriggerBuffer {entity = triggerEvent.EntityA});
            }
        }
    }
}
