/*
 * Gives each test a fresh game session. The constructor clears the plug-in assembly's writable
 * static fields and writes the given text as the plug-in's config file. It then removes any
 * Harmony patches left under the plug-in's id, builds the main menu, and only after that runs
 * Plugin.Load. Tests then advance time with Frames and drive the "Join via IP" section through
 * helpers that find its children by name. Parallel tests are off because all of this is
 * process-wide state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenteVik.DirectConnect.Tests;

/// <summary>Starts the game at its main menu and loads the plug-in as BepInEx does, afresh for each test.</summary>
internal sealed class Host
{
    private static readonly string ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config", Plugin.Guid + ".cfg");

    private readonly StringWriter _log = new();

    public Host(string config = "")
    {
        // A new game process: the mod's static state starts from its defaults.
        foreach (FieldInfo field in typeof(Plugin).Assembly.GetTypes()
                     .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                     .Where(f => !f.IsInitOnly && !f.IsLiteral))
        {
            // Value-type fields get their zero value, such as 0 or false, and reference fields get
            // null; readonly and const fields are left as they are.
            field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }

        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        // The file is written even when the text is empty, so no earlier test's settings reach
        // this Load.
        File.WriteAllText(ConfigPath, config);
        // Harmony patches outlive a test, so Load would otherwise patch methods that are already
        // patched.
        new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        Menu = MainMenuScene.Build();
        // Output is captured from here on, so Log holds everything Load prints.
        Console.SetOut(_log);
        new Plugin().Load();
    }

    public MainMenuManager Menu { get; }

    public string Log => _log.ToString();

    public static TMP_InputField Field(Transform section, string name) => section.Find(name)!.GetComponent<TMP_InputField>()!;

    public static string Placeholder(TMP_InputField field) => ((TMP_Text)field.placeholder!).text;

    public static void Click(Transform section) => section.Find("PlayButton")!.GetComponent<Button>()!.onClick.Invoke();

    public void Frames(int count, float seconds = 1f / 60f)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.RunFrame(seconds);
        }
    }

    /// <summary>Opens the join menu and returns the "Join via IP" section, two frames later.</summary>
    public Transform OpenJoinMenu()
    {
        Menu.joinMenu.gameObject.SetActive(true);
        Frames(2);
        return Menu.joinMenu.transform.Find("IpJoinSection")!;
    }

    public Transform Join(string address, string password)
    {
        Transform section = OpenJoinMenu();
        Field(section, "AddressField").text = address;
        Field(section, "IpJoinPassword").text = password;
        Click(section);
        return section;
    }
}
