using RenteVik.DirectConnect.Localization;
using RenteVik.DirectConnect.Networking;
using Il2CppInterop.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RenteVik.DirectConnect.UI;

/// <summary>Adds a "Join via IP" block to the join screen, below the room-code field.</summary>
internal static class IpJoinSection
{
    private const string SectionName = "IpJoinSection";
    private const string PasswordName = "IpJoinPassword";

    private const string HeadingPath = "Subheading";
    private const string PlayButtonPath = "PlayButton";
    private const string PlayLabelPath = "PlayButton/Text (TMP)";

    private const int AddressCharacterLimit = 253;
    private const int PasswordCharacterLimit = 32;
    private const float BusyAlpha = 0.5f;
    private const float DotsFrameSeconds = 0.35f;
    /// <summary>
    /// Both actions end in OnJoinClicked, so the button and Enter in either field behave the same.
    /// </summary>
    private static readonly System.Action JoinAction = OnJoinClicked;
    /// <summary>
    /// The submitted text is ignored; OnJoinClicked reads both fields itself.
    /// </summary>
    private static readonly System.Action<string> SubmitAction = _ => OnJoinClicked();

    /// <summary>The client sprite is embedded in the label as <c>&lt;font="CLIENT"&gt;...&lt;/font&gt;</c>.</summary>
    private static readonly System.Text.RegularExpressions.Regex IconMarkup =
        new("<font=[^>]*>.*?</font>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

    private static JoinMenu _pendingMenu;
    private static int _framesToWait;
    private static JoinMenu _menu;
    private static TMP_InputField _addressField;
    private static TMP_InputField _passwordField;
    private static TMP_Text _heading;
    private static TMP_Text _buttonLabel;
    private static CanvasGroup _group;
    private static bool _busy;
    private static string _buttonIcon;

    public static void Schedule(JoinMenu menu)
    {
        _pendingMenu = menu;
        _framesToWait = 2; // Let the menu's own layout settle first.
    }

    /// <summary>
    /// Runs every frame: waits out the delay, sets up the section itself, and keeps the
    /// "Connecting..." dots animating while a lookup is in flight.
    /// </summary>
    public static void Tick()
    {
        // Runs before the pending check so the dots keep moving long after setup has finished.
        AnimateBusyLabel();

        if (_pendingMenu == null)
        {
            return;
        }

        // A menu closed before the delay ends is dropped; its next OnEnable schedules it again.
        if (!_pendingMenu.gameObject.activeInHierarchy)
        {
            _pendingMenu = null;
            return;
        }

        // With a count of 2, the first Tick returns and the second one sets up. A new Schedule
        // replaces the menu and restarts the count.
        if (--_framesToWait > 0)
        {
            return;
        }

        var menu = _pendingMenu;
        // Cleared before Setup, so a setup that throws is logged once instead of retried every
        // frame.
        _pendingMenu = null;

        try
        {
            Setup(menu);
        }
        catch (System.Exception exception)
        {
            Plugin.Logger.LogError($"Failed to set up the 'Join via IP' section: {exception}");
        }
    }

    private static void Setup(JoinMenu menu)
    {
        _menu = menu;
        Loc.Refresh();

        var codeField = menu.addressField;
        if (codeField == null)
        {
            Plugin.Logger.LogWarning("JoinMenu.addressField is missing; skipping.");
            return;
        }

        var codeBlock = codeField.transform.parent;

        // Take the icon from the original button's label.
        _buttonIcon = ExtractIcon(codeBlock.Find(PlayLabelPath)?.GetComponent<TMP_Text>());

        // Found by name, so reopening the menu reuses the section built earlier instead of
        // stacking another copy.
        var section = codeBlock.parent.Find(SectionName);
        if (section == null)
        {
            section = Build(codeBlock, codeField);
        }
        // A section that already exists has to follow the screen it is opened on.
        Bind(section, codeField.name);

        // A lookup started on an earlier opening may still be running, so the lock state is
        // restored from it.
        SetBusy(AddressResolver.Busy);
        ApplyTexts();
    }

    private static Transform Build(Transform codeBlock, TMP_InputField codeField)
    {
        // Measure and clone with up-to-date layouts.
        Canvas.ForceUpdateCanvases();

        var parent = codeBlock.parent;
        var block = UiLayout.VisualRange(codeBlock, parent);

        // Keep the original gap to whatever comes next; use a default gap if there is nothing below.
        const float defaultGap = 24f;
        // The gap runs from the block's bottom to the top of the element below, clamped to 0–200.
        // For example, bottom 100 and top 70 give 30, so shift is the height plus 30.
        var gap = UiLayout.NearestBelow(parent, block.Min, codeBlock, out var belowRange) != null
            ? Mathf.Clamp(block.Min - belowRange.Max, 0f, 200f)
            : defaultGap;
        var shift = block.Height + gap;

        var section = UiLayout.CloneInactive(codeBlock.gameObject, parent).transform;
        section.name = SectionName;

        // Used to dim and lock the section while a lookup is running.
        section.gameObject.AddComponent<CanvasGroup>();

        // Directly after the original code block in the hierarchy.
        section.SetSiblingIndex(codeBlock.GetSiblingIndex() + 1);

        // The clone keeps its children's names, so the address field is found under the original
        // field's name.
        var address = section.Find(codeField.name).GetComponent<TMP_InputField>();
        InputFields.Reset(address, TMP_InputField.ContentType.Standard, AddressCharacterLimit, SubmitAction);

        // Drop the handlers copied from the original, so the cloned buttons only do what is wired below.
        foreach (var clonedButton in section.GetComponentsInChildren<Button>(true))
        {
            clonedButton.onClick = new Button.ButtonClickedEvent();
        }

        var playButton = section.Find(PlayButtonPath);
        // Falls back to the first button in the section when there is no PlayButton child.
        var button = playButton != null
            ? playButton.GetComponent<Button>()
            : section.GetComponentInChildren<Button>(true);
        if (button != null)
        {
            button.onClick.AddListener(DelegateSupport.ConvertDelegate<UnityEngine.Events.UnityAction>(JoinAction));
        }

        // Let a longer label shrink to fit the button instead of overflowing it.
        var playLabel = section.Find(PlayLabelPath)?.GetComponent<TMP_Text>();
        if (playLabel != null)
        {
            // With a font size of 30, the label can shrink down to 18.
            playLabel.fontSizeMax = playLabel.fontSize;
            playLabel.fontSizeMin = playLabel.fontSize * 0.6f;
            playLabel.enableAutoSizing = true;
        }

        var passwordShift = AddPasswordField(section, address);

        // Everything below the original block moves down to make room for the section and the
        // password row. The section itself moves by shift alone, which puts it right under the
        // block with the original gap.
        UiLayout.PushDown(parent, block.Min, shift + passwordShift, codeBlock, section);
        section.position -= parent.TransformVector(new Vector3(0f, shift, 0f));

        Plugin.Logger.LogInfo(
            $"Added 'Join via IP' section (offset {shift:0.#} + {passwordShift:0.#}).");
        return section;
    }

    /// <summary>Adds a password field below the address field and returns the height it takes.</summary>
    private static float AddPasswordField(Transform section, TMP_InputField address)
    {
        var slot = UiLayout.OwnRange(address.transform, section);
        // The row height plus spacing of 15% of it, at least 12. A 40-high row takes 52 and a
        // 100-high row takes 115.
        var height = slot.Height + Mathf.Max(12f, slot.Height * 0.15f);

        // Makes room inside the section first. The address field is skipped, so it stays where it
        // is.
        UiLayout.PushDown(section, slot.Min, height, address.transform);

        // Copied from the address field, which has already been stripped and reset, and then reset
        // again as a password field.
        var password = Object.Instantiate(address.gameObject, section, false);
        password.name = PasswordName;
        password.transform.SetSiblingIndex(address.transform.GetSiblingIndex() + 1);
        password.transform.position =
            address.transform.position - section.TransformVector(new Vector3(0f, height, 0f));

        InputFields.Reset(
            password.GetComponent<TMP_InputField>(),
            TMP_InputField.ContentType.Password,
            PasswordCharacterLimit,
            SubmitAction);

        return height;
    }

    private static void Bind(Transform section, string addressFieldName)
    {
        // Any of these can be null if the section lacks the expected child; every use checks for
        // null.
        _addressField = section.Find(addressFieldName)?.GetComponent<TMP_InputField>();
        _passwordField = section.Find(PasswordName)?.GetComponent<TMP_InputField>();
        _heading = section.Find(HeadingPath)?.GetComponent<TMP_Text>();
        _buttonLabel = section.Find(PlayLabelPath)?.GetComponent<TMP_Text>();
        _group = section.GetComponent<CanvasGroup>();
    }

    private static void ApplyTexts()
    {
        var strings = Loc.Current;
        if (_heading != null)
        {
            _heading.text = strings.Heading;
        }

        SetButtonLabel(_buttonIcon);
        InputFields.SetPlaceholder(_addressField, strings.AddressPlaceholder);
        InputFields.SetPlaceholder(_passwordField, strings.PasswordPlaceholder);
    }

    private static void SetButtonLabel(string suffix)
    {
        if (_buttonLabel == null)
        {
            return;
        }

        var label = Loc.Current.Button;
        // The suffix is either the icon or the dots, so while busy the dots take the icon's place.
        _buttonLabel.text = string.IsNullOrEmpty(suffix) ? label : label + " " + suffix;
    }

    private static void SetBusy(bool busy)
    {
        _busy = busy;

        if (_group != null)
        {
            _group.alpha = busy ? BusyAlpha : 1f;
            _group.interactable = !busy;
        }

        if (busy)
        {
            // Leave edit mode while the section is locked.
            _addressField?.DeactivateInputField(false);
            _passwordField?.DeactivateInputField(false);
        }
        else
        {
            // Puts the icon back once the dots stop.
            SetButtonLabel(_buttonIcon);
        }
    }

    /// <summary>
    /// While busy, cycles the label between one and three dots at a fixed rate, to show that the
    /// host lookup is still running.
    /// </summary>
    private static void AnimateBusyLabel()
    {
        if (!_busy || _buttonLabel == null)
        {
            return;
        }

        // At 0.8 s, 0.8 / 0.35 gives 2, so three dots show. PadRight keeps the text three
        // characters wide so the label does not jump.
        var shown = (int)(Time.unscaledTime / DotsFrameSeconds) % 3;
        SetButtonLabel(new string('.', shown + 1).PadRight(3));
    }

    /// <summary>The platform button's own icon, so this button matches the native ones.</summary>
    private static string ExtractIcon(TMP_Text label)
    {
        if (label == null || string.IsNullOrEmpty(label.text))
        {
            return null;
        }

        var match = IconMarkup.Match(label.text);
        return match.Success ? match.Value : null;
    }

    private static void OnJoinClicked()
    {
        // Nothing is bound until Setup has run on a section.
        if (_menu == null || _addressField == null || _passwordField == null)
        {
            return;
        }

        if (AddressResolver.Busy)
        {
            return; // Debounce: ignore clicks while the previous lookup is still running.
        }

        var kind = AddressResolver.Classify(_addressField.text, out var host);
        if (kind == AddressKind.Invalid)
        {
            Plugin.Logger.LogWarning($"Rejected invalid address: {_addressField.text}");
            InputFields.ShowError(_addressField, Loc.Current.InvalidAddress);
            return;
        }

        var password = _passwordField.text;
        // An empty password is refused before any lookup starts.
        if (string.IsNullOrEmpty(password))
        {
            InputFields.ShowError(_passwordField, Loc.Current.PasswordRequired);
            return;
        }

        if (kind == AddressKind.IpAddress)
        {
            DirectJoin.Join(_menu, host, password);
            return;
        }

        var menu = _menu; // Captured for the lookup callback.
        SetBusy(true);
        AddressResolver.Resolve(
            host,
            ip =>
            {
                // Both callbacks unlock the section first, whatever the outcome.
                SetBusy(false);
                // The menu may have closed while the lookup ran; in that case the result is
                // dropped.
                if (menu != null && menu.gameObject.activeInHierarchy)
                {
                    DirectJoin.Join(menu, ip, password);
                }
            },
            () =>
            {
                SetBusy(false);
                // Reads the field at callback time, which may be one bound after the lookup
                // started.
                InputFields.ShowError(_addressField, Loc.Current.HostNotFound);
            });
    }
}
