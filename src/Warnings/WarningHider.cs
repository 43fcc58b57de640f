using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace RenteVik.DirectConnect.Warnings;

/// <summary>
/// Hides the game's warning banners, such as "No network connection" while browsing server listings. Locating them
/// is value/shape based: the message is shown through a TextMeshPro label, so it scans active TMP labels for a
/// known warning word (case-insensitive, over all supported languages) and hides that label's banner root, the
/// first ancestor carrying a *Warning* component, within a few levels up. While hiding is on, banners are kept
/// hidden every frame.
/// </summary>
internal static class WarningHider
{
    /// <summary>
    /// Upper-case starts of the "warning" header in the supported languages; labels are compared upper-cased.
    /// Add a language by adding its word.
    /// </summary>
    private static readonly string[] WarningWords =
    {
        "WARNING",                                 // en
        "UWAGA",                                   // pl
        "ACHTUNG",                                 // de
        "ATTENTION",                               // fr
        "AVERTISSEMENT",                           // fr
        "ATENCIÓN", "ADVERTENCIA",                 // es
        "ATTENZIONE", "AVVISO",                    // it
        "AVISO",                                   // pt
        "ATENÇÃO",                                 // pt
        "ВНИМАНИЕ", "ПРЕДУПРЕЖДЕНИЕ",               // ru
        "УВАГА", "ПОПЕРЕДЖЕННЯ",                    // uk
        "VAROVÁNÍ",                                // cs
        "POZOR",                                   // sk
        "UYARI",                                   // tr
        "DİKKAT",                                  // tr
        "警告", "注意",                             // zh-CN / zh-TW / ja
        "경고", "주의"                              // ko
    };

    /// <summary>
    /// Strips TMP rich-text tags before matching, so "&lt;b&gt;WARNING&lt;/b&gt; No network" is
    /// compared as "WARNING No network".
    /// </summary>
    private static readonly Regex RichTextTags = new(@"<[^>]*>", RegexOptions.Compiled);

    /// <summary>Scanning walks every label, so it is throttled; restoring/hiding in between is cheap.</summary>
    private const float ScanInterval = 0.25f;

    /// <summary>How many levels up from the found label the banner root may be, bounds misdetection.</summary>
    private const int MaxAncestorDepth = 4;

    /// <summary>
    /// Starts at 0, so the first Tick after hiding is turned on scans at once.
    /// </summary>
    private static float _nextScan;

    /// <summary>
    /// Holds at most one entry per CanvasGroup; Hide checks the native pointer before adding one.
    /// </summary>
    private static readonly List<HiddenBanner> Banners = new();

    /// <summary>Whether banners are currently suppressed, toggled by <see cref="Plugin.HideWarningsKey"/>.</summary>
    public static bool Hidden { get; private set; }

    public static void HandleToggleKey()
    {
        if (KeyInput.WasPressed(Plugin.HideWarningsKey.Value))
        {
            SetHidden(!Hidden);
        }
    }

    public static void SetHidden(bool hidden)
    {
        Hidden = hidden;
        if (hidden)
        {
            // Scans at once, so banners already on screen vanish on the toggle frame instead of up
            // to 0.25 s later.
            Scan(logResult: true);
            Plugin.Logger.LogInfo("Warning banners: hidden.");
        }
        else
        {
            RestoreAll();
            Plugin.Logger.LogInfo("Warning banners: visible.");
        }
    }

    public static void Tick()
    {
        if (!Hidden)
        {
            return;
        }

        // At 60 fps a scan runs roughly every 15th frame.
        if (Time.unscaledTime >= _nextScan)
        {
            _nextScan = Time.unscaledTime + ScanInterval;
            Scan(logResult: false);
        }

        // Destroyed banners are dropped; the rest are forced hidden again every frame.
        Banners.RemoveAll(b => b.Group == null);
        // Re-applied every frame, so any write to alpha or blocksRaycasts between scans is undone
        // by the next LateUpdate.
        foreach (HiddenBanner banner in Banners)
        {
            banner.Group!.alpha = 0f;
            banner.Group.blocksRaycasts = false;
        }
    }

    private static void Scan(bool logResult)
    {
        int found = 0;
        // Only active objects are returned. A banner that is inactive now is picked up by a later
        // scan once it activates.
        TMP_Text[] labels = Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None);
        foreach (TMP_Text label in labels)
        {
            if (label == null || !IsWarningText(label.text))
            {
                continue;
            }

            Transform root = FindBannerRoot(label.transform);
            if (Hide(root) && logResult)
            {
                Plugin.Logger.LogInfo($"Hiding banner '{PathOf(root)}' (text: \"{Plain(label.text)}\").");
            }

            // Counts banners that are already hidden too, so the "none" message appears only when
            // no warning label exists.
            found++;
        }

        if (logResult && found == 0)
        {
            Plugin.Logger.LogInfo("No warning banner is on screen right now; new ones will be hidden as they appear.");
        }
    }

    private static bool IsWarningText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        string plain = Plain(text).ToUpperInvariant();
        // Matching is by prefix only: "WARNING: No network" matches, "No warning" does not.
        return WarningWords.Any(word => plain.StartsWith(word, System.StringComparison.Ordinal));
    }

    /// <summary>
    /// Walks up from the label to the root of the banner: the nearest ancestor that carries a component whose
    /// type name mentions "Warning" (e.g. "Message_Warning"). Falls back to the label's parent when none does.
    /// </summary>
    private static Transform FindBannerRoot(Transform label)
    {
        Transform current = label;
        // Depth 0 is the label itself, so up to five transforms are checked.
        for (int depth = 0; depth <= MaxAncestorDepth && current != null; current = current.parent, depth++)
        {
            foreach (Component component in current.GetComponents<Component>())
            {
                // GetComponents<Component> yields base Component wrappers. The IL2CPP type gives
                // the concrete class name.
                if (component != null && component.GetIl2CppType().Name.IndexOf("Warning", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return current;
                }
            }
        }

        // Falls back to the label itself when it has no parent.
        return label.parent != null ? label.parent : label;
    }

    private static bool Hide(Transform root)
    {
        // A CanvasGroup with alpha 0 and no raycast blocking hides the banner and lets clicks pass
        // through while the object stays active.
        CanvasGroup? group = root.GetComponent<CanvasGroup>();
        // A group the mod added is destroyed on restore rather than reset, so the object ends up
        // as it was.
        bool addedByMod = group == null;
        if (addedByMod)
        {
            group = root.gameObject.AddComponent<CanvasGroup>();
        }

        // Already hidden: remembering it again would store the 0 this method wrote as the original alpha,
        // so restoring would leave the banner hidden.
        if (Banners.Any(b => b.Group != null && b.Group.Pointer == group!.Pointer))
        {
            return false;
        }

        // The original values are captured before they are overwritten below; RestoreAll depends
        // on this order.
        Banners.Add(new HiddenBanner(group!, group!.alpha, group.blocksRaycasts, addedByMod));
        group.alpha = 0f;
        group.blocksRaycasts = false;
        return true;
    }

    private static void RestoreAll()
    {
        foreach (HiddenBanner banner in Banners)
        {
            if (banner.Group == null)
            {
                continue;
            }

            if (banner.AddedByMod)
            {
                // Destroy takes effect at the end of the frame.
                Object.Destroy(banner.Group);
            }
            else
            {
                banner.Group.alpha = banner.OriginalAlpha;
                banner.Group.blocksRaycasts = banner.OriginalBlocksRaycasts;
            }
        }

        // Entries for destroyed groups are dropped here too.
        Banners.Clear();
    }

    /// <summary>
    /// Null becomes empty. Newlines become spaces, so "WARNING\nNo network" reads as "WARNING No
    /// network" and logs on one line.
    /// </summary>
    private static string Plain(string text) => RichTextTags.Replace(text ?? "", "").Replace('\n', ' ').Trim();

    private static string PathOf(Transform t)
    {
        // Log-only hierarchy path, e.g. "Canvas/Popup/Message_Warning".
        StringBuilder path = new(t.name);
        for (Transform parent = t.parent; parent != null; parent = parent.parent)
        {
            path.Insert(0, parent.name + "/");
        }

        return path.ToString();
    }

    /// <summary>
    /// Remembers a group's state from before hiding, so RestoreAll can put it back.
    /// </summary>
    private sealed class HiddenBanner
    {
        public readonly CanvasGroup Group;
        public readonly float OriginalAlpha;
        public readonly bool OriginalBlocksRaycasts;
        public readonly bool AddedByMod;

        public HiddenBanner(CanvasGroup group, float originalAlpha, bool originalBlocksRaycasts, bool addedByMod)
        {
            Group = group;
            OriginalAlpha = originalAlpha;
            OriginalBlocksRaycasts = originalBlocksRaycasts;
            AddedByMod = addedByMod;
        }
    }
}
