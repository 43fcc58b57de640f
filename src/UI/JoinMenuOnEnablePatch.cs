/*
 * Harmony postfix on JoinMenu.OnEnable that schedules the IP join section for each enabled menu,
 * logging exceptions instead of throwing them.
 */
using HarmonyLib;

namespace RenteVik.DirectConnect.UI;

[HarmonyPatch(typeof(JoinMenu), "OnEnable")]
internal static class JoinMenuOnEnablePatch
{
    private static void Postfix(JoinMenu __instance)
    {
        try
        {
            IpJoinSection.Schedule(__instance);
        }
        catch (System.Exception exception)
        {
            Plugin.Logger.LogError(exception);
        }
    }
}
