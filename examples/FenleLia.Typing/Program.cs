using FenleLia.Core.Engines;
using FenleLia.Core.Models;
using FenleLia.Typing;

// Runs the Core's input engines from the command line, the way a host feeds them keys.
//   usage: FenleLia.Typing [engine id] [keys]   (keys default to standard input)
var registry = new InputEngineRegistry();
registry.Register(new VietnameseEngine());
registry.Register(new ChinesePinyinEngine(ChineseInputMode.PinyinSimplified));
registry.Register(new ChinesePinyinEngine(ChineseInputMode.PinyinTraditional));
registry.Register(new ChinesePinyinEngine(ChineseInputMode.HanVietTraditional));

// The App's saved settings apply: macros, custom keymap, input method and active engine.
var settings = SettingsStore.Load();
var id = args.Length > 0 ? args[0] : settings.ActiveEngineId;
var engine = registry.Get(id);
if (engine is null)
{
    Console.Error.WriteLine($"Không có bộ gõ '{id}'. Các bộ gõ: {string.Join(", ", registry.All.Select(e => e.Id))}");
    return 1;
}

var keys = args.Length > 1 ? args[1] : Console.In.ReadToEnd();
Console.WriteLine(TypingHost.Type(engine, keys, settings));
if (engine is ICandidateEngine candidates && candidates.CurrentCandidates.Count > 0)
{
    var page = candidates.GetCurrentPageCandidates().Select((c, i) => $"{i + 1}.{c}");
    Console.WriteLine($"[{candidates.PageIndex + 1}/{candidates.TotalPages}] {string.Join(" ", page)}");
}
return 0;
