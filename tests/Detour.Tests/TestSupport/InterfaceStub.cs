using System.Reflection;

namespace Detour.Tests.TestSupport;

/// <summary>
/// A do-nothing implementation of an interface a test doesn't exercise: void calls return, others
/// return what <c>answer</c> gives for the method, else the return type's default.
/// </summary>
public class InterfaceStub : DispatchProxy
{
    private Func<MethodInfo, object?>? _answer;

    public static T Create<T>(Func<MethodInfo, object?>? answer = null)
        where T : class
    {
        var stub = DispatchProxy.Create<T, InterfaceStub>();
        ((InterfaceStub)(object)stub)._answer = answer;
        return stub;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) =>
        method!.ReturnType == typeof(void) ? null
        : _answer?.Invoke(method)
            ?? (method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null);
}
