// Stand-in do BepInEx 6 (IL2CPP): nao e o BepInEx. Faz so o papel do carregador que src/ usa:
// o atributo do plug-in, o log no console e a leitura do .cfg em BepInEx/config/<GUID>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        // Como o BepInEx: log com o Name do atributo, config em BepInEx/config/<GUID>.cfg
        // (relativo a pasta do jogo, aqui a pasta de trabalho).
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    // Le o formato .cfg do BepInEx: [Secao], Chave = Valor, comentarios com #.
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _values = new();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _values[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        // Valor do arquivo, ou o padrao quando o arquivo ou a chave faltam.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!_values.TryGetValue((section, key), out var text)) return new ConfigEntry<T> { Value = defaultValue };
            object value = typeof(T).IsEnum
                ? Enum.Parse(typeof(T), text, true)
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return new ConfigEntry<T> { Value = (T)value };
        }
    }
}
