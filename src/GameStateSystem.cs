/*
 * Applies game-state changes on the main thread with immediate structural changes, and runs every
 * frame even when no entity matches its queries. Power pills without Kill lose PowerPill and
 * PhysicsVelocity. A player carrying Kill loses a life, stops moving and passes the same Kill to
 * every enemy.
 */
using Unity.Entities;
using Unity.Transforms;
using Unity.Physics;
using Unity.Mathematics;
using Unity.Burst;
using UnityEngine;
using Unity.Collections;
using Unity.Rendering;
using Unity.Physics.Systems;
using Unity.Scenes;

[AlwaysUpdateSystem]
public class GameStateSystem : SystemBase
{
    protected override void OnUpdate()
    {
        var playerQuery = GetEntityQuery(ComponentType.ReadOnly<Player>());
        var enemyQuery = GetEntityQuery(ComponentType.ReadOnly<Enemy>());

        Entities.WithAll<PowerPill>().WithNone<Kill>().ForEach((Entity e) =>
        {
            EntityManager.RemoveComponent<PowerPill>(e);
            EntityManager.RemoveComponent<PhysicsVelocity>(e);
            
        }).WithStructuralChanges().Run();
        
        // Requiring PhysicsVelocity, which the body then removes, limits this to the first frame
        // in which the player has Kill.
        Entities.WithAll<Player>().WithAll<PhysicsVelocity>().ForEach((Entity e, in Kill kill) =>
        {
            // Give every enemy a kill as well.
          
            EntityManager.RemoveComponent<PhysicsVelocity>(e);
            EntityManager.RemoveComponent<Movable>(e);
            GameManager.instance.LoseLife();
            // Lives below zero destroy every player entity, not only the one that was hit.
            if (GameManager.instance.lives < 0)
            {
                var players = playerQuery.ToEntityArray(Allocator.TempJob);
                foreach (var entity in players)
                {
                    EntityManager.DestroyEntity(entity);
                }
                players.Dispose();
            }
            var enemies = enemyQuery.ToEntityArray(Allocator.TempJob);
            foreach (var entity in enemies)
            {
               
                // Each enemy receives a copy of the player's Kill data and loses its movement and
                // OnKill.
                EntityManager.AddComponentData<Kill>(entity, kill);
                EntityManager.RemoveComponent<PhysicsVelocity>(entity);
                EntityManager.RemoveComponent<Movable>(entity);
                EntityManager.RemoveComponent<OnKill>(entity);
            }
            enemies.Dispose();



        }).WithStructuralChanges().Run(); 

       
            
    }

   
}
