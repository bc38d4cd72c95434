/*
 * Steers every entity that has Enemy, Movable and Translation through a grid of walls using
 * physics raycasts, on the main thread each frame. An enemy keeps its direction until it has
 * travelled more than 0.9 units from the cell where it last chose, or until a wall lies within 0.7
 * units ahead. It then picks at random among the open axis directions other than straight back,
 * and reverses only when none is open.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Collections;
using Unity.Rendering;
public class EnemySystem : SystemBase
{
    /// <summary>
    /// The fixed seed makes the random sequence the same on every run.
    /// </summary>
    Unity.Mathematics.Random rng = new Unity.Mathematics.Random(1234);
    private struct MovementRayCast
    {
        [ReadOnly]
        public PhysicsWorld pw;
        /// <summary>
        /// Returns true when the move is ruled out: either direction is the exact reverse of
        /// currentDirection, which keeps turning back out of the random choice, or a ray 0.7 units
        /// long from pos hits a wall.
        /// </summary>
        public bool CheckRay(float3 pos, float3 direction, float3 currentDirection)
        {


                if (direction.Equals(-currentDirection))
                {
                    return true;
                }
                else
                {
                    var input = new RaycastInput
                    {
                        Start = pos,
                        End = pos + (direction*0.7f),
                        Filter = new CollisionFilter
                        {
                            GroupIndex = 0,
                            BelongsTo = (uint)CollideCategory.Enemy,
                            CollidesWith = (uint)CollideCategory.Wall,
                        }
                    };
                    return pw.CastRay(input);
                }
        }
    }
    protected override void OnUpdate()
    { 
        var raycaster = new MovementRayCast()
        {
            pw = World.GetOrCreateSystem<BuildPhysicsWorld>().PhysicsWorld
        };
        // Only this call advances the field. The copy used inside the loop is never stored back,
        // so without this call every frame would start from the same state.
        rng.NextInt();
        var rngTemp = rng;
        Entities.WithAll<Enemy, Movable>().WithAll<Translation>().ForEach((ref Movable mov, ref Enemy enemy, in Translation trns) =>
        {
            bool blocked = raycaster.CheckRay(trns.Value, mov.direction, mov.direction);
            // For example, with previousCell at (0,0,0) and the enemy at (0,0,0.95), the distance
            // 0.95 exceeds 0.9, so a new choice is made and previousCell becomes (0,0,1).
            if (math.distance(trns.Value, enemy.previousCell) > 0.9f ||  blocked)
            {
                enemy.previousCell = math.round(trns.Value);
                NativeList<float3> acceptableDirections = new NativeList<float3>(Allocator.Temp);
                if (!raycaster.CheckRay(trns.Value, new float3(0f, 0f, -1f), mov.direction))
                {
                    acceptableDirections.Add(new float3(0f,0f,-1f));
                }
                if (!raycaster.CheckRay(trns.Value, new float3(0f, 0f, 1f),mov.direction))
                {
                    acceptableDirections.Add(new float3(0f, 0f, 1f));
                }
                if (!raycaster.CheckRay(trns.Value, new float3(-1f, 0f, 0f), mov.direction))
                {
                    acceptableDirections.Add(new float3(-1f,0f,0f));
                }
                if (!raycaster.CheckRay(trns.Value, new float3(1f, 0f, 0f), mov.direction))
                {
                    acceptableDirections.Add(new float3(1f, 0f, 0f));
                }
                // The enemy turns back unless another direction is open.
                mov.direction = -mov.direction;
                if(acceptableDirections.Length > 0)
                {
                    mov.direction = acceptableDirections[rngTemp.NextInt(acceptableDirections.Length)];
                }
                acceptableDirections.Dispose();
            }
        }).Run();
    }
}
