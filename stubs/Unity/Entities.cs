// Stand-in for the engine's Unity.Entities: components kept by type per entity; everything runs at once.
using System.Collections;
using Unity.Collections;
using Unity.Jobs;

namespace Unity.Entities;

public interface IComponentData { }

public interface IBufferElementData { }

public struct Prefab : IComponentData { }

public class AlwaysUpdateSystemAttribute : Attribute { }

public readonly record struct Entity(int Index);

public class DynamicBuffer<T> : List<T>
{
    public DynamicBuffer() { }
    public DynamicBuffer(IEnumerable<T> items) : base(items) { }
    public int Length => Count;
}

public struct BufferFromEntity<T>
{
    internal EntityManager manager;
    public bool HasComponent(Entity entity) => manager.HasComponent<T>(entity);
    public DynamicBuffer<T> this[Entity entity] => manager.GetBuffer<T>(entity);
}

public struct ComponentType
{
    internal Type type;
    public static ComponentType ReadOnly<T>() => new() { type = typeof(T) };
}

public class EntityQuery
{
    internal EntityManager manager;
    internal Type[] types;
    public NativeArray<Entity> ToEntityArray(Allocator allocator) => new(manager.entities.Keys.Where(e => manager.Matches(e, types, Type.EmptyTypes)));
}

public struct TimeData
{
    public float DeltaTime;
    /// <summary>
    /// elapsedTime is dropped; Unity's TimeData also keeps it as ElapsedTime.
    /// </summary>
    public TimeData(double elapsedTime, float deltaTime) { DeltaTime = deltaTime; }
}

public class EntityManager
{
    internal readonly Dictionary<Entity, Dictionary<Type, object>> entities = new();
    int last;

    public Entity CreateEntity() { var entity = new Entity(++last); entities[entity] = new(); return entity; }

    public bool Exists(Entity entity) => entities.ContainsKey(entity);
    public bool HasComponent<T>(Entity entity) => Exists(entity) && entities[entity].ContainsKey(typeof(T));
    public void AddComponentData<T>(Entity entity, T data) => entities[entity][typeof(T)] = data;
    public T GetComponentData<T>(Entity entity) => (T)entities[entity][typeof(T)];
    public void RemoveComponent<T>(Entity entity) => entities[entity].Remove(typeof(T));
    public DynamicBuffer<T> AddBuffer<T>(Entity entity) => (DynamicBuffer<T>)(entities[entity][typeof(T)] = new DynamicBuffer<T>());
    public DynamicBuffer<T> GetBuffer<T>(Entity entity) => (DynamicBuffer<T>)entities[entity][typeof(T)];
    public void DestroyEntity(Entity entity) => entities.Remove(entity);

    public Entity Instantiate(Entity prefab)
    {
        var entity = CreateEntity();
        foreach (var (type, data) in entities[prefab].Where(c => c.Key != typeof(Prefab))) entities[entity][type] = data is IList ? Activator.CreateInstance(data.GetType(), data) : data;
        return entity;
    }

    internal bool Matches(Entity entity, IEnumerable<Type> all, IEnumerable<Type> none) => Exists(entity)
        && all.All(entities[entity].ContainsKey) && !none.Append(typeof(Prefab)).Any(entities[entity].ContainsKey);
}

public class EntityCommandBuffer
{
    readonly List<Action<EntityManager>> commands = new();
    readonly Dictionary<Entity, Entity> instantiated = new();

    public EntityCommandBuffer(Allocator allocator) { }

    public Entity Instantiate(Entity prefab) { var placeholder = new Entity(-1 - commands.Count); commands.Add(manager => instantiated[placeholder] = manager.Instantiate(prefab)); return placeholder; }

    public void AddComponent<T>(Entity entity, T data) => commands.Add(manager => manager.AddComponentData(Resolve(entity), data));
    public void DestroyEntity(Entity entity) => commands.Add(manager => manager.DestroyEntity(Resolve(entity)));
    Entity Resolve(Entity entity) => instantiated.GetValueOrDefault(entity, entity);
    public void Playback(EntityManager manager) => commands.ForEach(command => command(manager));
    public void Dispose() { }
}

public class World
{
    readonly List<SystemBase> systems = new();
    public World(string name) { }
    public EntityManager EntityManager { get; } = new();
    public TimeData Time { get; private set; }
    public void SetTime(TimeData time) => Time = time;

    public T GetOrCreateSystem<T>() where T : SystemBase, new() => systems.OfType<T>().FirstOrDefault() ?? Add(new T { World = this });
    T Add<T>(T system) where T : SystemBase { systems.Add(system); return system; }

    /// <summary>
    /// Systems run in the order first requested; Unity runs them through system groups ordered by
    /// update attributes.
    /// </summary>
    public void Update() => systems.ToList().ForEach(system => system.Update());
}

public abstract class SystemBase
{
    public World World { get; internal set; }
    public EntityManager EntityManager => World.EntityManager;
    public TimeData Time => World.Time;
    protected JobHandle Dependency { get; set; }
    protected ForEachJob Entities => new(this);
    protected abstract void OnUpdate();
    /// <summary>
    /// OnUpdate runs every frame even with no matching entity; Unity skips such a system unless it
    /// has AlwaysUpdateSystem, which goes unread here.
    /// </summary>
    internal void Update() => OnUpdate();
    protected void CompleteDependency() { }
    protected bool HasComponent<T>(Entity entity) => EntityManager.HasComponent<T>(entity);
    protected T GetComponent<T>(Entity entity) => EntityManager.GetComponentData<T>(entity);
    /// <summary>
    /// Adds the component when absent, where Unity throws.
    /// </summary>
    protected void SetComponent<T>(Entity entity, T data) => EntityManager.AddComponentData(entity, data);
    protected BufferFromEntity<T> GetBufferFromEntity<T>(bool isReadOnly) => new() { manager = EntityManager };
    public EntityQuery GetEntityQuery(params ComponentType[] types) => new() { manager = EntityManager, types = types.Select(t => t.type).ToArray() };
}

public class ForEachJob
{
    readonly SystemBase system;
    readonly List<Type> all = new(), none = new();
    Delegate body;

    internal ForEachJob(SystemBase system) { this.system = system; }

    public ForEachJob WithAll<T>() { all.Add(typeof(T)); return this; }
    public ForEachJob WithAll<T1, T2>() => WithAll<T1>().WithAll<T2>();
    public ForEachJob WithAll<T1, T2, T3>() => WithAll<T1, T2>().WithAll<T3>();
    public ForEachJob WithNone<T>() { none.Add(typeof(T)); return this; }
    public ForEachJob WithBurst() => this;
    public ForEachJob WithoutBurst() => this;
    public ForEachJob WithStructuralChanges() => this;
    public ForEachJob ForEach(Delegate body) { this.body = body; return this; }
    /// <summary>
    /// Runs the body at once and returns an empty handle, where Unity schedules a job.
    /// </summary>
    public JobHandle Schedule() { Run(); return default; }

    public void Run()
    {
        var parameters = body.Method.GetParameters().Select(p => p.ParameterType).ToArray();
        var keys = parameters.Select(t => t.GetElementType() ?? t).Select(t => t.IsGenericType ? t.GetGenericArguments()[0] : t).ToArray();
        var need = keys.Where(k => k != typeof(Entity)).Concat(all).ToList();
        var manager = system.EntityManager;
        foreach (var entity in manager.entities.Keys.ToList().Where(e => manager.Matches(e, need, none)))
        {
            var components = manager.entities[entity];
            var args = keys.Select(k => k == typeof(Entity) ? entity : components[k]).ToArray();
            body.DynamicInvoke(args);
            for (int i = 0; i < args.Length; i++) if (parameters[i].IsByRef) components[keys[i]] = args[i];
        }
    }
}
