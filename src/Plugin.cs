/*
 * A BepInEx plugin loads a WAV file from its own folder into a shared static clip and uses Harmony
 * prefixes to swap it in for game audio. The prefixes on the AudioSource.clip setter and on
 * PlayOneShot(AudioClip, float) both ask ShouldReplace, which compares the lowercased clip name
 * against the configured keywords. Loading runs as a coroutine, so patches are active before the
 * clip exists, and until it loads every clip plays unchanged. OnDestroy removes the patches.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;

namespace FulingLaughReplacer
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.modmaker.fulinglaughreplacer";
        public const string PluginName = "Fuling Laugh Replacer";
        public const string PluginVersion = "1.0.0";

        internal static ManualLogSource Log;
        /// <summary>
        /// Stays null if the file is missing or fails to load, and ShouldReplace then rejects every
        /// clip.
        /// </summary>
        internal static AudioClip ReplacementClip;

        /// <summary>
        /// Bound in Awake before PatchAll, because the patches call ShouldReplace, which reads
        /// these entries.
        /// </summary>
        internal static ConfigEntry<string> MatchKeywords;
        internal static ConfigEntry<bool> DebugLogClipNames;
        internal static ConfigEntry<string> ReplacementFileName;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            // Standardmaessig weit gefasst: Die Suche matcht *Teilstrings* im Clipnamen,
            // deshalb reicht "fuling", um z.B. auch "Fuling_Bark" oder "Fuling_Die" mitzuerfassen.
            MatchKeywords = Config.Bind(
                "General",
                "MatchKeywords",
                "laugh,goblin,fuling",
                "Kommagetrennte Liste von Teilstrings (Groß-/Kleinschreibung egal). Jeder AudioClip, dessen Name einen dieser Teilstrings enthaelt, " +
                "wird durch deine WAV-Datei ersetzt. Standard erfasst moeglichst breit alles, was mit Fuling zu tun haben koennte (Laute, Treffer, Tod).");

            DebugLogClipNames = Config.Bind(
                "Debug",
                "LogAllClipNames",
                false,
                "Wenn true: JEDER abgespielte AudioClip-Name wird ins BepInEx-Log (BepInEx/LogOutput.log) geschrieben. " +
                "Hilft, weitere Fuling-Clipnamen zu finden, falls die Standardfilter oben nicht alles abdecken.");

            ReplacementFileName = Config.Bind(
                "General",
                "ReplacementFileName",
                "hehehe.wav",
                "Dateiname deiner Ersatz-Audiodatei. Muss im selben Ordner wie diese DLL liegen.");

            // Info.Location is the plugin DLL's path, and "." is the fallback when it has no
            // directory part.
            string pluginDir = Path.GetDirectoryName(Info.Location) ?? ".";
            string path = Path.Combine(pluginDir, ReplacementFileName.Value);
            if (!File.Exists(path))
            {
                Log.LogError($"[FulingLaughReplacer] Datei nicht gefunden: {path}. Bitte hehehe.wav in denselben Ordner wie die Plugin-DLL legen.");
            }
            else
            {
                // The clip loads over later frames, so Awake goes on to patch at once.
                StartCoroutine(LoadReplacementClip(path));
            }

            // The Harmony id is the GUID, so UnpatchSelf in OnDestroy removes only this plugin's
            // patches.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(Assembly.GetExecutingAssembly());
            Log.LogInfo("[FulingLaughReplacer] geladen.");
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        private IEnumerator LoadReplacementClip(string path)
        {
            string url = "file://" + path.Replace("\\", "/");

            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.WAV))
            {
                yield return request.SendWebRequest();

                // On either error ReplacementClip stays null, so no clip is ever replaced.
                if (request.isNetworkError || request.isHttpError)
                {
                    Log.LogError($"[FulingLaughReplacer] Fehler beim Laden von {path}: {request.error}");
                    yield break;
                }

                ReplacementClip = DownloadHandlerAudioClip.GetContent(request);
                // Lowercased, this name contains "fuling", which is a default keyword, so the
                // reference check in ShouldReplace is what keeps the replacement from matching
                // itself.
                ReplacementClip.name = "FulingLaughReplacer_Custom";
                Log.LogInfo($"[FulingLaughReplacer] '{ReplacementFileName.Value}' erfolgreich geladen " +
                            $"({ReplacementClip.length:0.00}s, {ReplacementClip.channels} Kanal/Kanaele).");
            }
        }

        internal static bool ShouldReplace(AudioClip clip)
        {
            if (clip == null || ReplacementClip == null) return false;
            // Vermeide Rekursion, falls der Ersatz jemals selbst in eine Suche rutscht.
            if (ReferenceEquals(clip, ReplacementClip)) return false;

            // Logged before matching, so with debugging on every non-null clip except the
            // replacement is written, whether it matches or not.
            if (DebugLogClipNames.Value)
                Log.LogInfo($"[FulingLaughReplacer] Clip abgespielt: '{clip.name}'");

            string name = clip.name.ToLowerInvariant();
            // Split on every call, so edited keywords take effect on the next play. For " Laugh,
            // ,x" the loop tests "laugh", skips the empty entry, then tests "x".
            string[] keywords = MatchKeywords.Value.Split(',');
            foreach (string raw in keywords)
            {
                string kw = raw.Trim().ToLowerInvariant();
                if (kw.Length == 0) continue;
                // Substring test, so the keyword "goblin" matches a clip named "Goblin_Roar"
                // through "goblin_roar".
                if (name.Contains(kw)) return true;
            }
            return false;
        }
    }

    [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.clip), MethodType.Setter)]
    internal static class AudioSource_SetClip_Patch
    {
        /// <summary>
        /// The prefix changes the argument by ref before the original setter runs, so the
        /// AudioSource stores the replacement.
        /// </summary>
        private static void Prefix(ref AudioClip value)
        {
            if (Plugin.ShouldReplace(value))
                value = Plugin.ReplacementClip;
        }
    }

    [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayOneShot), new[] { typeof(AudioClip), typeof(float) })]
    internal static class AudioSource_PlayOneShot_Patch
    {
        // Only the overload with a float volume is patched, and the swapped clip plays at the
        // caller's volume.
        private static void Prefix(ref AudioClip clip)
        {
            if (Plugin.ShouldReplace(clip))
                clip = Plugin.ReplacementClip;
        }
    }
}
