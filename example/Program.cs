// Plays the host: loads the plug-in as BepInEx does, then hands it clips as the game and engine do.
using System;
using System.Reflection;
using FulingLaughReplacer;
using UnityEngine;

Plugin plugin = new Plugin();
void Call(string method) => typeof(Plugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
Call("Awake");

AudioSource source = new AudioSource();
foreach (string name in args)
{
    source.clip = new AudioClip { name = name };
    source.PlayOneShot(new AudioClip { name = name }, 1f);
    Console.WriteLine($"{name}: clip -> {source.clip.name}, PlayOneShot -> {source.oneShotClip.name}");
}

Call("OnDestroy");
source.clip = new AudioClip { name = args[0] };
Console.WriteLine($"after unload, {args[0]}: clip -> {source.clip.name}");
