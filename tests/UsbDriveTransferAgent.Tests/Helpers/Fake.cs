/*
 * A DispatchProxy-based test double for any interface. Each call is appended to Calls under a
 * lock. Property setters store their value, and the matching getter returns it once set. Any other
 * call is answered by the first match in this order: a handler keyed by method name, the Target
 * object, or a default for the return type. Tests add handlers before exercising the code and read
 * CallsTo afterwards.
 */
using System.Reflection;

namespace UsbDriveTransferAgent.Tests.Helpers;

/// <summary>
/// A test double of any interface: records every call, keeps what properties were set to, and
/// answers from a handler named after the method, else from its Target, else with the return
/// type's default.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    private readonly Dictionary<string, object> _properties = new();

    /// <summary>
    /// Locked on every write and read, because calls can arrive from parallel tasks.
    /// </summary>
    public List<(string Name, object[] Args)> Calls { get; } = new();

    /// <summary>
    /// Keyed by plain method name, so overloads share one handler. Event subscriptions can be
    /// caught with keys such as "add_DriveDisconnected".
    /// </summary>
    public Dictionary<string, Func<object[], object>> Handlers { get; } = new();

    /// <summary>
    /// DispatchProxy.Create returns an instance of this proxy that also implements T, which is why
    /// both casts succeed.
    /// </summary>
    public T Object => (T)(object)this;

    public T Target { get; set; }

    public static Fake<T> Create() => (Fake<T>)(object)DispatchProxy.Create<T, Fake<T>>();

    public IEnumerable<object[]> CallsTo(string name)
    {
        // Returns a copied list taken under the lock, so callers can enumerate it while other
        // threads keep recording.
        lock (Calls) return Calls.Where(c => c.Name == name).Select(c => c.Args).ToList();
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        lock (Calls) Calls.Add((method.Name, args));
        if (method.Name.StartsWith("set_"))
        {
            // Strips the "set_" prefix, so set_CurrentUsbDrive is stored under "CurrentUsbDrive"
            // for the matching getter.
            _properties[method.Name[4..]] = args[0];
            return null;
        }
        // A getter whose property was never set falls through to the handler, Target and default
        // steps below.
        if (method.Name.StartsWith("get_") && _properties.TryGetValue(method.Name[4..], out var value)) return value;
        if (Handlers.TryGetValue(method.Name, out var handler)) return handler(args);
        if (Target != null) return method.Invoke(Target, args);
        return Default(method.ReturnType);
    }

    /// <summary>
    /// Task gives a completed task. Task&lt;X&gt; gives a completed task holding X's default, found
    /// recursively, so Task&lt;Task&lt;int&gt;&gt; works too. Value types give their zero value,
    /// and reference types and void give null.
    /// </summary>
    private static object Default(Type type)
    {
        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = Default(type.GetGenericArguments()[0]);
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new[] { result });
        }
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
