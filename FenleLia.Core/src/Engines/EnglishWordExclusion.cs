/*
 * Holds a fixed list of common English words, abbreviations, file extensions and programming
 * terms, and answers whether a given word exactly matches one of them, ignoring letter case.
 */
using System;
using System.Collections.Generic;

namespace FenleLia.Core.Engines;

/// <summary>
/// Has no state apart from the word set, which is built once when the class is first used; no
/// member here changes it afterwards.
/// </summary>
public static class EnglishWordExclusion
{
    /// <summary>
    /// OrdinalIgnoreCase makes "JSON", "Json" and "json" hit the same entry; it compares characters
    /// without culture rules, so results do not depend on the machine's locale. Lookup is a hash
    /// test, so its cost does not grow with the length of the list.
    /// </summary>
    private static readonly HashSet<string> Words = new(StringComparer.OrdinalIgnoreCase)
    {
        "app", "api", "arg", "args", "array", "async", "auth", "auto", "await",
        "back", "base", "bash", "batch", "beta", "bind", "bit", "blob", "block", "body", "bool", "boot", "branch", "break", "build", "byte",
        "cache", "call", "card", "case", "cast", "catch", "cert", "char", "chat", "check", "child", "class", "clean", "clear", "click", "clone", "close", "cloud", "code", "color", "commit", "config", "const", "copy", "core", "count", "crash", "create", "cron", "curl", "cursor",
        "dark", "data", "date", "debug", "decode", "default", "delete", "demo", "deploy", "desk", "diff", "dir", "disk", "div", "doc", "dock", "docs", "docx", "dom", "done", "dot", "down", "draft", "drag", "draw", "drive", "drop", "dump",
        "echo", "edge", "edit", "else", "email", "emit", "empty", "encode", "end", "engine", "enter", "entry", "enum", "env", "error", "eval", "event", "excel", "exec", "exit", "export", "expr",
        "face", "fail", "false", "fast", "feed", "fetch", "field", "file", "fill", "filter", "find", "fire", "fix", "flag", "flash", "flat", "flex", "float", "flow", "flush", "focus", "folder", "font", "footer", "for", "force", "fork", "form", "format", "frame", "free", "from", "front", "full", "func",
        "game", "gate", "get", "git", "github", "global", "go", "goal", "google", "graph", "grid", "group", "guard", "guest", "guide",
        "hack", "handle", "hard", "hash", "head", "header", "heap", "help", "hex", "hide", "high", "hint", "history", "hold", "home", "hook", "host", "hot", "hotkey", "hour", "hover", "html", "http", "https",
        "icon", "id", "ide", "idle", "if", "image", "img", "import", "in", "index", "info", "init", "inline", "input", "insert", "install", "int", "item",
        "java", "job", "join", "json", "jump", "just",
        "keep", "key", "kill", "kind", "kit",
        "label", "lang", "last", "late", "launch", "layer", "layout", "lazy", "lead", "leaf", "left", "len", "less", "let", "level", "lib", "life", "light", "like", "limit", "line", "link", "linux", "list", "live", "load", "local", "lock", "log", "login", "logo", "long", "look", "loop", "loss", "low", "lower",
        "mac", "macro", "mail", "main", "make", "map", "margin", "mark", "mask", "master", "match", "math", "max", "media", "meet", "mem", "memory", "menu", "merge", "meta", "method", "metric", "micro", "mid", "min", "mini", "minus", "mix", "mock", "mod", "mode", "model", "module", "month", "more", "most", "mount", "mouse", "move", "multi", "music", "mute", "mutex",
        "name", "native", "nav", "near", "need", "nest", "net", "new", "news", "next", "nice", "node", "noise", "none", "norm", "normal", "not", "note", "notify", "now", "null", "num", "number",
        "obj", "object", "off", "office", "offset", "ok", "old", "on", "once", "one", "online", "only", "open", "opt", "option", "or", "order", "org", "origin", "other", "out", "outer", "output", "over", "owner",
        "pack", "pad", "page", "paint", "pair", "panel", "param", "parent", "parse", "part", "pass", "paste", "patch", "path", "pause", "pay", "pdf", "peak", "peek", "peer", "pen", "pending", "perf", "perm", "phone", "photo", "pick", "pic", "pin", "ping", "pipe", "pixel", "place", "plain", "plan", "play", "player", "plugin", "plus", "png", "point", "poll", "pool", "pop", "popup", "port", "pos", "post", "power", "pptx", "pre", "prefix", "press", "prev", "price", "prime", "print", "private", "pro", "proc", "process", "prod", "profile", "prog", "project", "prompt", "prop", "props", "proto", "proxy", "public", "publish", "pull", "pure", "push", "put", "python",
        "query", "queue", "quick", "quit", "quote",
        "race", "radio", "radius", "ram", "rand", "random", "range", "rank", "rate", "ratio", "raw", "react", "read", "ready", "real", "reboot", "rec", "record", "rect", "red", "redis", "redo", "ref", "refresh", "regex", "region", "reg", "reject", "rel", "release", "reload", "rem", "remote", "remove", "rename", "render", "repair", "repeat", "replace", "reply", "repo", "report", "req", "request", "res", "reset", "resize", "resolve", "rest", "restart", "restore", "result", "resume", "retry", "return", "rev", "review", "rgb", "rich", "right", "ring", "risk", "role", "roll", "room", "root", "rotate", "round", "route", "row", "rtf", "rule", "run", "runner", "runtime", "rust",
        "safe", "sale", "salt", "same", "sample", "sandbox", "save", "scale", "scan", "scene", "schema", "scheme", "scope", "score", "screen", "script", "scroll", "sdk", "search", "sec", "second", "secret", "section", "secure", "seed", "seek", "select", "self", "send", "sender", "sense", "sent", "seq", "serial", "serve", "server", "service", "session", "set", "setting", "setup", "sha", "shade", "shadow", "shape", "share", "sharp", "sheet", "shell", "shift", "ship", "shop", "short", "shot", "should", "show", "shrink", "shut", "side", "sign", "signal", "silent", "simple", "single", "sink", "site", "size", "skew", "skill", "skin", "skip", "slash", "sleep", "slice", "slide", "slim", "slot", "slow", "slug", "small", "smart", "smooth", "snap", "snippet", "socket", "soft", "solid", "solve", "some", "soon", "sort", "sound", "source", "space", "span", "spark", "spawn", "spec", "speed", "spell", "spin", "split", "spot", "spring", "sprite", "sql", "sqlite", "src", "ssh", "ssl", "stack", "stage", "stamp", "stand", "star", "start", "stat", "state", "static", "stats", "status", "stay", "std", "step", "stick", "still", "stop", "store", "story", "str", "stream", "street", "stress", "strict", "strike", "string", "strip", "stroke", "strong", "struct", "stub", "studio", "study", "stuff", "style", "sub", "submit", "sudo", "suffix", "suite", "sum", "summary", "sun", "super", "supply", "support", "sure", "surf", "surface", "swap", "sweep", "swift", "swim", "swing", "switch", "symbol", "sync", "syntax", "sys", "system",
        "tab", "table", "tag", "tail", "take", "talk", "tall", "tap", "tape", "target", "task", "tax", "tcp", "team", "tech", "tell", "temp", "template", "term", "test", "text", "than", "thank", "that", "the", "their", "them", "theme", "then", "there", "these", "they", "thick", "thin", "thing", "think", "third", "this", "thread", "three", "throw", "thumb", "tick", "ticket", "tide", "tidy", "tie", "tier", "tight", "tile", "till", "tilt", "time", "timer", "tiny", "tip", "title", "tls", "tmp", "todo", "toggle", "token", "told", "tone", "too", "took", "tool", "top", "topic", "total", "touch", "tour", "toward", "tower", "town", "trace", "track", "trade", "traffic", "trail", "train", "trait", "trans", "trap", "trash", "tray", "treat", "tree", "trend", "trial", "trick", "trigger", "trim", "trip", "triple", "true", "trunk", "trust", "truth", "try", "ts", "tsx", "tty", "tube", "tune", "tunnel", "tuple", "turn", "tutor", "tv", "tweak", "tweet", "twice", "twin", "twist", "two", "txt", "type", "typo",
        "udp", "ui", "uid", "ultra", "un", "unable", "unbind", "unblock", "under", "undo", "unfold", "unicode", "uniform", "union", "unique", "unit", "unity", "unix", "unknown", "unless", "unlike", "unlink", "unlock", "unmount", "unpack", "unpin", "unread", "unset", "unsign", "until", "unused", "unwrap", "up", "update", "upgrade", "upload", "upon", "upper", "uptime", "uri", "url", "usage", "usb", "use", "used", "user", "users", "using", "usual", "utf", "util", "utils", "uuid", "ux",
        "val", "valid", "value", "var", "vars", "vary", "vast", "vault", "vec", "vector", "vendor", "ver", "verb", "verify", "version", "versus", "vert", "very", "via", "video", "view", "vim", "virtual", "virus", "vis", "visible", "vision", "visit", "visual", "vital", "vivid", "vm", "voice", "void", "vol", "volume", "vote", "vpn", "vs", "vue",
        "wait", "wake", "walk", "wall", "wallet", "want", "war", "warm", "warn", "was", "wash", "waste", "watch", "water", "wave", "way", "weak", "wealth", "wear", "weather", "web", "webapp", "webhook", "website", "week", "weight", "weird", "welcome", "well", "went", "were", "west", "wet", "what", "wheel", "when", "where", "which", "while", "white", "who", "whole", "whom", "whose", "why", "wide", "widget", "width", "wifi", "wiki", "wild", "will", "win", "wind", "window", "windows", "wing", "winner", "winter", "wipe", "wire", "wise", "wish", "with", "within", "without", "wizard", "won", "wonder", "wood", "word", "words", "work", "worker", "world", "worry", "worse", "worst", "worth", "would", "wrap", "write", "writer", "wrong", "www",
        "x64", "x86", "xls", "xlsx", "xml", "xor",
        "yaml", "yard", "yeah", "year", "yellow", "yes", "yet", "yield", "yml", "you", "young", "your", "yours", "youtube",
        "zero", "zip", "zone", "zoom"
    };

    /// <summary>
    /// Only whole-string matches count: "args" is in the list and returns true, while "arrays"
    /// returns false even though "array" is present, because no prefix, suffix or plural matching
    /// is done.
    /// </summary>
    public static bool IsExcludedEnglishWord(string rawWord)
    {
        // Null and empty both return false rather than throwing, so a caller can pass an empty
        // buffer directly.
        if (string.IsNullOrEmpty(rawWord))
        {
            return false;
        }

        // No trimming is done: " api" with a leading space or "api." with punctuation does not
        // match, so the caller must pass the bare word. Entries that mix digits and letters, such
        // as "x64" and "x86", match only exactly as written.
        return Words.Contains(rawWord);
    }
}
