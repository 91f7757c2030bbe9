// Stand-in for the Unity engine. Nothing is rendered; a host drives a frame by sending "LateUpdate".

namespace UnityEngine;

public class Object
{
    bool destroyed;
    /// <summary>
    /// Takes effect at once here, while Unity delays destruction to the end of the frame.
    /// </summary>
    public static void Destroy(Object obj) => obj.destroyed = true;
    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
}

public class GameObject(string name) : Object
{
    public string name = name;
    public Transform transform = new();
    List<MonoBehaviour> components = new();

    public T AddComponent<T>() where T : MonoBehaviour => (T)AddComponent(typeof(T));

    public MonoBehaviour AddComponent(Type type)
    {
        var component = (MonoBehaviour)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        Call(component, "Awake");
        return component;
    }

    public void SendMessage(string methodName) => components.ForEach(c => { if (this && c) Call(c, methodName); });

    static void Call(MonoBehaviour component, string methodName) => component.GetType().GetMethod(methodName)?.Invoke(component, null);
}

public class MonoBehaviour : Object
{
    public GameObject gameObject;
}

public class Transform
{
    public Vector3 position;
    public Quaternion rotation;
    /// <summary>
    /// Setting parent neither moves children with it nor makes position local, unlike Unity.
    /// </summary>
    public Transform parent { get; set; }
}

public record struct Vector3(float x, float y, float z)
{
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => this * (1 / magnitude);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x}, {y}, {z})";
}

// A rotation, kept as the direction it faces.
public record struct Quaternion(Vector3 forward);

public struct Ray(Vector3 origin, Vector3 direction)
{
    public Vector3 origin = origin;
    public Vector3 direction { get; set => field = value.normalized; } = direction.normalized;
}

public struct RaycastHit
{
    public Vector3 point;
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static float Floor(float f) => MathF.Floor(f);
}
