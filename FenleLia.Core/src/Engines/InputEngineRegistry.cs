/*
 * Defines the result an engine returns for each key, and a registry that maps engine ids, ignoring
 * case, to engine instances.
 */
using System;
using System.Collections.Generic;

namespace FenleLia.Core.Engines;

public readonly record struct InputProcessResult(
    bool Handled,
    int BackspaceCount,
    string ReplacementText)
{
    public static InputProcessResult PassThrough => new(false, 0, string.Empty);
    /// <summary>
    /// Replace(0, "") consumes a key without editing text.
    /// </summary>
    public static InputProcessResult Replace(int backspaces, string text) => new(true, backspaces, text);
}

public sealed class InputEngineRegistry
{
    private readonly Dictionary<string, IInputEngine> _engines = new(StringComparer.OrdinalIgnoreCase);

    public void Register(IInputEngine engine)
    {
        // A second engine with the same id replaces the first.
        _engines[engine.Id] = engine;
    }

    public IInputEngine? Get(string id)
    {
        return _engines.TryGetValue(id, out var engine) ? engine : null;
    }

    public IReadOnlyCollection<IInputEngine> All => _engines.Values;
}
