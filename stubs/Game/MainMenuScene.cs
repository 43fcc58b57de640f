// Stand-in for Big Walk's main menu scene: builds it as the game's scene holds it. See README.
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using kcp2k;

/// <summary>Starts the game afresh at its main menu.</summary>
public static class MainMenuScene
{
    /// <summary>Unloads everything and builds the main menu, with Mirror at the game's defaults.</summary>
    public static MainMenuManager Build()
    {
        foreach (Transform root in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null))
        {
            Object.DestroyImmediate(root.gameObject);
        }

        NetworkServer.active = false;
        NetworkServer.tickRate = 30;
        NetworkServer.connections.Clear();
        NetworkClient.isConnected = false;
        NetworkClient.sendRate = 30;
        Transport.active = null;

        Transform canvas = Ui("Canvas", null, 0f, 1080f, typeof(Canvas)).transform;
        var manager = Ui("MainMenu", canvas, 0f, 1080f, typeof(MainMenuManager)).GetComponent<MainMenuManager>()!;
        MainMenuManager.instance = manager;

        GameObject connecting = Ui("ConnectingMenu", manager.transform, 0f, 600f);
        connecting.SetActive(false);
        Label("Text (TMP)", connecting.transform, 0f, 60f, "Connecting...");

        GameObject join = Ui("JoinMenu", manager.transform, 0f, 600f);
        join.SetActive(false);
        Label("Title", join.transform, 250f, 60f, "Join a game");
        Transform block = Ui("RoomCode", join.transform, 80f, 170f).transform;
        Label("Subheading", block, 60f, 40f, "Room code").gameObject.AddComponent<LocalizedText>().text = "Room code";
        TMP_InputField address = Field("AddressField", block, 5f, "Enter room code...");
        Button("PlayButton", block, -55f, "Join <font=\"CLIENT\">A</font>");
        Button("BackButton", join.transform, -110f, "Back");
        manager.joinMenu = join.AddComponent<JoinMenu>();
        manager.joinMenu.addressField = address;
        manager.joinMenu.connectingMenu = connecting;

        GameObject password = Ui("PasswordMenu", manager.transform, 0f, 300f);
        password.SetActive(false);
        Label("Title", password.transform, 60f, 50f, "Password required");
        manager.passwordMenu = password.AddComponent<PasswordMenu>();
        manager.passwordMenu.passwordField = Field("PasswordField", password.transform, 0f, "Password...");

        GameObject banner = Ui("Message_Warning", canvas, -450f, 100f, typeof(Message_Warning));
        Label("Text (TMP)", banner.transform, 0f, 80f, "<b>WARNING</b>\nNo network connection");

        NetworkManager.singleton = new GameObject("NetworkManager", typeof(NetworkManager), typeof(KcpTransport)).GetComponent<NetworkManager>();
        LocalizationManager.instance = new GameObject("LocalizationManager", typeof(LocalizationManager)).GetComponent<LocalizationManager>();
        return manager;
    }

    private static GameObject Ui(string name, Transform? parent, float y, float height, params System.Type[] components)
    {
        var gameObject = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        var rect = (RectTransform)gameObject.transform;
        rect.width = 600f;
        rect.height = height;
        rect.SetParent(parent, false);
        rect.localPosition = new Vector3(0f, y, 0f);
        return gameObject;
    }

    private static TMP_Text Label(string name, Transform parent, float y, float height, string text)
    {
        var label = Ui(name, parent, y, height, typeof(TMP_Text)).GetComponent<TMP_Text>()!;
        label.text = text;
        return label;
    }

    private static TMP_InputField Field(string name, Transform parent, float y, string placeholder)
    {
        var field = Ui(name, parent, y, 50f, typeof(TMP_InputField)).GetComponent<TMP_InputField>()!;
        field.placeholder = Label("Placeholder", field.transform, 0f, 50f, placeholder);
        field.textComponent = Label("Text", field.transform, 0f, 50f, string.Empty);
        return field;
    }

    private static void Button(string name, Transform parent, float y, string label)
    {
        Ui(name, parent, y, 40f, typeof(Button));
        Label("Text (TMP)", parent.Find(name)!, 0f, 40f, label);
    }
}
