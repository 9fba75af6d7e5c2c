/*
 * Runs the real Plugin against the stub host. xUnit builds a new instance for each test, so each
 * test first writes hehehe.wav and captures the console. Start then optionally writes a cfg,
 * constructs Plugin and invokes Awake by reflection. Play sets AudioSource.clip and reads back the
 * name, which shows whether the patched setter swapped the clip. Dispose unpatches, clears the
 * static ReplacementClip and deletes the cfg, so the next test binds defaults again.
 */
using System;
using System.IO;
using System.Reflection;
using FulingLaughReplacer;
using HarmonyLib;
using NAudio.Wave;
using UnityEngine;
using Xunit;

// Runs the real Plugin as BepInEx and the engine join it; one class, as its statics and patches are shared.
public class PluginTests : IDisposable
{
    private static readonly string Dir = AppContext.BaseDirectory;
    /// <summary>
    /// This is the same path the BaseUnityPlugin stub builds, so a file written here is what Bind
    /// reads.
    /// </summary>
    private static readonly string Cfg = Path.Combine(Dir, "BepInEx", "config", Plugin.PluginGuid + ".cfg");
    private readonly StringWriter _log = new StringWriter();
    private readonly AudioSource _source = new AudioSource();
    private Plugin _plugin;

    public PluginTests()
    {
        // ManualLogSource writes to Console, so log assertions search this writer.
        Console.SetOut(_log);
        // 16000 bytes per channel at 8000 Hz, 16-bit, is 16000 / (8000 × 2) = 1 second, which
        // gives the (1f, 2) that Load_SwapsMatchingClipsOnly checks.
        Wav("hehehe.wav", 2);
    }

    public void Dispose()
    {
        Call("OnDestroy");
        Plugin.ReplacementClip = null;
        File.Delete(Cfg);
    }

    private static void Wav(string name, int channels) =>
        WaveFileWriter.CreateWaveFile(Path.Combine(Dir, name), new RawSourceWaveStream(new byte[16000 * channels], 0, 16000 * channels, new WaveFormat(8000, 16, channels)));

    private void Call(string method) =>
        typeof(Plugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_plugin, null);

    private void Start(string cfg = null)
    {
        // The file must exist before new Plugin(), because the ConfigFile is read in the base
        // constructor.
        if (cfg != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Cfg));
            File.WriteAllText(Cfg, cfg);
        }
        _plugin = new Plugin();
        Call("Awake");
    }

    private string Play(string name)
    {
        // The setter is patched, so reading the name back reveals any swap.
        _source.clip = new AudioClip { name = name };
        return _source.clip.name;
    }

    [Fact]
    public void Load_SwapsMatchingClipsOnly()
    {
        Start();
        Assert.Equal("FulingLaughReplacer_Custom", Play("Fuling_Laugh"));
        Assert.Equal((1f, 2), (_source.clip.length, _source.clip.channels));
        Assert.Equal("Troll_Roar", Play("Troll_Roar"));
    }

    [Fact]
    public void PlayOneShot_PlaysReplacement()
    {
        Start();
        _source.PlayOneShot(new AudioClip { name = "Goblin_Hit" }, 0.5f);
        Assert.Equal("FulingLaughReplacer_Custom", _source.oneShotClip.name);
    }

    [Fact]
    public void Settings_KeywordsAndFileNameComeFromCfg()
    {
        Wav("other.wav", 1);
        // The assertions expect case to be ignored ("ROAR" matches "Troll_roar"), and they expect
        // the empty items between the commas to match nothing, since Fuling_Laugh stays.
        Start("[General]\nMatchKeywords = ROAR,,\nReplacementFileName = other.wav\n");
        Assert.Equal("Fuling_Laugh", Play("Fuling_Laugh"));
        Assert.Equal("FulingLaughReplacer_Custom", Play("Troll_roar"));
        // other.wav was written mono, so one channel shows the configured file was loaded.
        Assert.Equal(1, _source.clip.channels);
    }

    [Fact]
    public void LogAllClipNames_LogsEachClip()
    {
        Start("[Debug]\nLogAllClipNames = true\n");
        Play("Troll_Roar");
        Assert.Contains("Clip abgespielt: 'Troll_Roar'", _log.ToString());
    }

    [Fact]
    public void OnDestroy_RemovesPatches()
    {
        Start();
        Call("OnDestroy");
        Assert.Equal("Fuling_Laugh", Play("Fuling_Laugh"));
    }

    [Theory]
    [InlineData(null, "Datei nicht gefunden")]
    [InlineData("kein WAV", "Fehler beim Laden")]
    public void BadFile_LogsErrorAndSwapsNothing(string content, string error)
    {
        string wav = Path.Combine(Dir, "hehehe.wav");
        File.Delete(wav);
        // With null content the file stays deleted, which tests the missing-file path. Otherwise
        // non-WAV text tests the load failure.
        if (content != null)
            File.WriteAllText(wav, content);
        Start();
        Assert.Contains("[Error  :Fuling Laugh Replacer] [FulingLaughReplacer] " + error, _log.ToString());
        // The patches stay in place after a failed load, yet Play still returns the original name,
        // because no replacement clip was set.
        Assert.True(Harmony.HasAnyPatches(Plugin.PluginGuid));
        Assert.Equal("Fuling_Laugh", Play("Fuling_Laugh"));
    }
}
