// The host's part, through the stand-ins of stubs/: builds the game's main menu, loads Direct Connect as BepInEx's
// chainloader does, runs Unity frames at about 60 a second and joins through the "Join via IP" section.
// Usage: dotnet run --project example -- <address> <password>
using System;
using System.Linq;
using System.Threading;
using Mirror;
using RenteVik.DirectConnect;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

string address = args.Length > 0 ? args[0] : string.Empty;
string password = args.Length > 1 ? args[1] : string.Empty;

MainMenuManager menu = MainMenuScene.Build();
new Plugin().Load();

menu.joinMenu.gameObject.SetActive(true);
Transform? section = null;
for (int frame = 0; frame < 60 && section == null; frame++)
{
    Run(1);
    section = menu.joinMenu.transform.Find("IpJoinSection");
}

if (section == null)
{
    Console.WriteLine("The 'Join via IP' section did not appear.");
    return 1;
}

Show("The join menu with the section:");
TMP_InputField[] fields = section.GetComponentsInChildren<TMP_InputField>(false);
fields[0].text = address;
fields[1].text = password;
section.Find("PlayButton")!.GetComponent<Button>()!.onClick.Invoke();
Run(1);
Show("After the click:");

Run(120);
Show("Two seconds later:");
Rates("In the session");
NetworkClient.Disconnect();
Run(60);
Rates("After leaving");
return 0;

static void Run(int frames)
{
    for (int i = 0; i < frames; i++)
    {
        PlayerLoop.RunFrame(1f / 60f);
        Thread.Sleep(16);
    }
}

void Show(string title)
{
    Console.WriteLine(title);
    if (!menu.joinMenu.gameObject.activeInHierarchy)
    {
        Console.WriteLine("  (the join menu is closed)");
        return;
    }

    foreach (TMP_Text label in menu.joinMenu.GetComponentsInChildren<TMP_Text>(false).Where(l => l.enabled && l.text.Length > 0).OrderByDescending(l => l.transform.position.y))
    {
        Console.WriteLine($"  y={label.transform.position.y,6:0}  {label.text.Replace("\n", " ")}");
    }
}

static void Rates(string when) => Console.WriteLine(
    $"{when}: Mirror rates: NetworkServer.tickRate={NetworkServer.tickRate} Hz, NetworkClient.sendRate={NetworkClient.sendRate} Hz, " +
    $"NetworkManager.sendRate={NetworkManager.singleton!.sendRate} Hz, serverTickRate={NetworkManager.singleton.serverTickRate} Hz.");
