/*
 * Checks the dependency injection setup as text: regular expressions pull each registration out of
 * ServiceConfigurator.cs, and the constructors of each implementation are read from every .cs file
 * under src. ReadGraph turns this into a map from service name to the registered services its
 * chosen constructor needs, plus a list of what could not be resolved. One test asserts that list
 * is empty; the other runs a depth-first search for cycles over the map and collects everything
 * the tray service reaches. Type names are compared after Normalize, so namespaces, spaces and
 * nullability marks never cause a mismatch.
 */
using System.Text.RegularExpressions;

namespace Detour.Tests.Shell;

/// <summary>
/// WPF doesn't run here, so the container is checked by reading ServiceConfigurator.cs and the
/// constructors of the classes it registers, choosing each constructor the way the container does
/// (the longest one whose parameters are all registered).
/// </summary>
public sealed class ServiceConfiguratorTests
{
    [Fact]
    public void EveryConstructorParameterOfEveryRegistrationIsRegistered()
    {
        // Only the list of unresolved items is used here; the graph itself is discarded.
        ReadGraph(out var missing);

        // Entries read "class X" when no file declares X, or "X(T)" for each unregistered required
        // parameter T.
        Assert.True(missing.Count == 0, "Not registered: " + string.Join("; ", missing));
    }

    [Fact]
    public void NothingCyclesAndTheTrayDependsNeitherOnItselfNorOnSmartNotifications()
    {
        var graph = ReadGraph(out _);

        var state = new Dictionary<string, bool>(); // false: on the current path, true: done
        foreach (var service in graph.Keys)
        {
            // Every service is tried as a root; Visit returns at once for those already finished,
            // so each node's dependencies are walked only once.
            Visit(service, graph, state, []);
        }

        var trayDependencies = new HashSet<string>();
        // Collect follows constructor edges transitively, so finding ITrayIconService among its
        // own dependencies means a cycle through it, and finding ISmartNotificationService catches
        // indirect dependencies as well as direct ones.
        Collect("ITrayIconService", graph, trayDependencies);
        Assert.DoesNotContain("ITrayIconService", trayDependencies);
        Assert.DoesNotContain("ISmartNotificationService", trayDependencies);
    }

    private static void Visit(string service, Dictionary<string, List<string>> graph, Dictionary<string, bool> state, List<string> path)
    {
        // A service seen again while still false is on the current path, so the path plus this
        // service is reported as a cycle; true means its subtree was already checked.
        if (state.TryGetValue(service, out var done))
        {
            Assert.True(done, "Cycle: " + string.Join(" -> ", path.Append(service)));
            return;
        }

        // Marking before descending lets a back edge be detected; the mark turns true only after
        // all dependencies return, and the path is trimmed back so sibling branches start clean.
        state[service] = false;
        path.Add(service);
        // A service with no entry in the graph, such as one whose constructor could not be chosen,
        // is treated as having no dependencies.
        foreach (var dependency in graph.GetValueOrDefault(service, []))
        {
            Visit(dependency, graph, state, path);
        }

        path.RemoveAt(path.Count - 1);
        state[service] = true;
    }

    private static void Collect(string service, Dictionary<string, List<string>> graph, HashSet<string> found)
    {
        foreach (var dependency in graph.GetValueOrDefault(service, []))
        {
            // Add returns false for a service already found, which ends the recursion on shared
            // dependencies and on cycles.
            if (found.Add(dependency))
            {
                Collect(dependency, graph, found);
            }
        }
    }

    /// <summary>
    /// Service name -> the services its implementation's constructor takes. Factory registrations
    /// and Lazy/Func parameters resolve later, so they add no edge.
    /// </summary>
    private static Dictionary<string, List<string>> ReadGraph(out List<string> missing)
    {
        var src = FindSourceRoot();
        // Files under obj folders are build output and are left out of the search.
        var sources = Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
            .Where(path => !path.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"))
            .Select(File.ReadAllText)
            .ToList();
        var configurator = File.ReadAllText(Path.Combine(src, "Infrastructure", "DependencyInjection", "ServiceConfigurator.cs"));

        var registrations = new List<(string Service, string? Implementation)>();
        // Matches AddSingleton<, AddTransient< or AddScoped<; the generic arguments run from that
        // '<' to its matching '>'.
        foreach (Match match in Regex.Matches(configurator, @"\.Add(?:Singleton|Transient|Scoped)<"))
        {
            // match.Index + match.Length - 1 is the '<' itself, so ClosingIndex starts counting
            // there and returns the index of the matching '>'.
            var end = ClosingIndex(configurator, match.Index + match.Length - 1, '<', '>');
            var arguments = SplitTopLevel(configurator[(match.Index + match.Length)..end]);
            // Anything inside the parentheses after '>', as in AddSingleton<IFoo>(sp => ...),
            // counts as a factory or instance whose dependencies are not read; AddSingleton<IFoo,
            // Foo>() is not one.
            var isFactory = configurator[end + 1] == '(' && configurator[end + 2] != ')';
            // The first generic argument is the service and the last the implementation, which for
            // a single argument such as AddSingleton<Foo>() is Foo itself.
            registrations.Add((Normalize(arguments[0]), isFactory ? null : Normalize(arguments[^1])));
        }

        // IServiceProvider counts as registered because the container supplies it itself.
        var registered = registrations.Select(r => r.Service).Append("IServiceProvider").ToHashSet();
        var graph = new Dictionary<string, List<string>>();
        missing = [];
        foreach (var (service, implementation) in registrations)
        {
            if (implementation is null)
            {
                graph[service] = [];
                continue;
            }

            var constructors = ReadConstructors(implementation, sources);
            if (constructors is null)
            {
                missing.Add($"class {implementation}");
                continue;
            }

            // Optional parameters never disqualify a constructor. Example: with constructors (IA)
            // and (IA, IB) where only IA is registered, (IA) is chosen; if IB were registered,
            // (IA, IB) would win as the longer one.
            var chosen = constructors
                .Where(parameters => parameters.All(p => p.Optional || registered.Contains(p.Type)))
                .MaxBy(parameters => parameters.Count);
            if (chosen is null)
            {
                // When no constructor qualifies, the unregistered required parameters of the
                // longest one are reported.
                missing.AddRange(constructors.MaxBy(c => c.Count)!
                    .Where(p => !p.Optional && !registered.Contains(p.Type))
                    .Select(p => $"{implementation}({p.Type})"));
                continue;
            }

            // Unregistered optional parameters are dropped too, so only resolvable services become
            // edges.
            graph[service] = chosen
                .Where(p => registered.Contains(p.Type) && p.Type != "IServiceProvider"
                    && !p.Type.StartsWith("Lazy<") && !p.Type.StartsWith("Func<"))
                .Select(p => p.Type)
                .ToList();
        }

        return graph;
    }

    /// <summary>
    /// Public constructors of the class (including a primary constructor), or null when no file
    /// declares it. A class that declares none has the parameterless one.
    /// </summary>
    private static List<List<(string Type, bool Optional)>>? ReadConstructors(string name, List<string> sources)
    {
        // The \b after the name keeps a search for Foo from matching FooBar; a class declared in
        // several files contributes constructors from each of them.
        var declaring = sources.Where(text => Regex.IsMatch(text, $@"\b(class|record)\s+{name}\b")).ToList();
        if (declaring.Count == 0)
        {
            return null;
        }

        var constructors = new List<List<(string, bool)>>();
        foreach (var text in declaring)
        {
            // "public Name(" finds an ordinary constructor and "class Name(" a primary one;
            // constructors with other access modifiers are not matched.
            foreach (Match match in Regex.Matches(text, $@"(public\s+|\bclass\s+){name}\s*\("))
            {
                // open is the index of the '(' that ends the match.
                var open = match.Index + match.Length - 1;
                var parameters = text[(open + 1)..ClosingIndex(text, open, '(', ')')];
                // Parts of zero length are dropped, so "()" yields an empty parameter list instead
                // of one blank parameter.
                constructors.Add(SplitTopLevel(parameters)
                    .Where(p => p.Length > 0)
                    .Select(p =>
                    {
                        // Any default value is cut off and everything before the last space is the
                        // type, so "ILogger<Foo>? log = null" gives ("ILogger<Foo>", true) after
                        // Normalize.
                        var declaration = p.Split('=')[0].Trim();
                        return (Normalize(declaration[..declaration.LastIndexOf(' ')]), p.Contains('='));
                    })
                    .ToList());
            }
        }

        // A class with no matched public constructor gets one empty parameter list, which always
        // qualifies.
        return constructors.Count > 0 ? constructors : [[]];
    }

    private static int ClosingIndex(string text, int open, char opening, char closing)
    {
        // Counting starts at the opening character itself, so depth is 1 after it and reaches 0
        // exactly at its matching closer.
        var depth = 0;
        for (var i = open; i < text.Length; i++)
        {
            depth += text[i] == opening ? 1 : text[i] == closing ? -1 : 0;
            if (depth == 0)
            {
                return i;
            }
        }

        throw new InvalidOperationException("Unbalanced " + opening);
    }

    private static List<string> SplitTopLevel(string text)
    {
        var parts = new List<string>();
        var depth = 0;
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            // Commas inside <...> or (...) stay in their part, so "Dictionary<string, int> a, IFoo
            // b" splits into two parts.
            depth += text[i] is '<' or '(' ? 1 : text[i] is '>' or ')' ? -1 : 0;
            if (text[i] == ',' && depth == 0)
            {
                parts.Add(text[start..i].Trim());
                start = i + 1;
            }
        }

        // The text after the last comma is the final part; an empty input yields one empty string.
        parts.Add(text[start..].Trim());
        return parts;
    }

    /// <summary>Drops namespaces, nullability and whitespace: "Zapret.IFoo?" -> "IFoo".</summary>
    private static string Normalize(string type) =>
        Regex.Replace(Regex.Replace(type, @"\s+|\?", string.Empty), @"\b\w+\.", string.Empty);

    private static string FindSourceRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var src = Path.Combine(dir.FullName, "src");
            if (File.Exists(Path.Combine(src, "Infrastructure", "DependencyInjection", "ServiceConfigurator.cs")))
            {
                return src;
            }
        }

        throw new DirectoryNotFoundException("src/ not found above the test output");
    }
}
