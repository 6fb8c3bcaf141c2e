// The start's status line: what a player reads off the screen besides its texts (lives with the
// time to the next one, currency, the running timer, the skin and helmet), and recorded state.
using System;
using System.Linq;
using UnityEngine;
using VelraVel.Common.Runtime.Utils;
using Object = UnityEngine.Object;

public static class Status
{
    /// <summary>
    /// The LivesManager whose OnTimerValueChanged event already has a handler attached here; Line
    /// attaches a new handler only when FindObjectOfType returns a manager other than this one, so
    /// repeated calls do not stack handlers on the same manager.
    /// </summary>
    private static LivesManager _watched;
    /// <summary>
    /// Ticks to the next life as last reported by the event, or -1 when the event said not to show
    /// it. Any negative value drops the "(next in …)" part. For example, 900000000 ticks is 90
    /// seconds, which formats as "01:30"; "mm" takes only the 0–59 minutes component, so hours are
    /// not shown.
    /// </summary>
    private static long _nextLifeTicks = -1;

    public static string Line()
    {
        var lives = Object.FindObjectOfType<LivesManager>();
        if (lives != null && lives != _watched)
        {
            _watched = lives;
            // The handler only stores the value, so the text shows whatever the event last
            // reported before this call; until the event first fires, the value stays at -1.
            lives.OnTimerValueChanged += (show, delay) => _nextLifeTicks = show ? delay : -1;
        }

        string line = "Status:";
        if (lives != null)
            line += " lives " + lives.LivesText + (_nextLifeTicks >= 0 ? " (next in " + TimeSpan.FromTicks(_nextLifeTicks).ToString(@"mm\:ss") + ")" : "");
        var currency = Object.FindObjectOfType<CurrencyManager>();
        if (currency != null)
            line += " | currency " + currency.CurrencyText;
        var timer = Object.FindObjectOfType<Timer>();
        if (timer != null)
            line += " | timer " + timer.ElapsedTime.TotalSeconds.ToString("0.00");
        var skins = Object.FindObjectOfType<VehicleSelectManager>();
        if (skins != null && skins.SelectedItem != null)
            line += " | skin " + skins.SelectedItem.UniqueId + (skins.SelectedItem.Locked ? " (locked)" : "");
        // The helmet part is always appended, even when no manager objects are found; a null or
        // empty HelmetId reads "none".
        line += " | helmet " + (string.IsNullOrEmpty(HelmetVisuals.HelmetId) ? "none" : HelmetVisuals.HelmetId);
        return line;
    }

    public static string Describe(Animator animator)
    {
        // Parameters come out as "key=value" joined by ", ". The " played …" suffix appears only
        // when at least one state was recorded, with the states joined by bare commas.
        return string.Join(", ", animator.Parameters.Select(p => p.Key + "=" + p.Value)) +
               (animator.PlayedStates.Count > 0 ? " played " + string.Join(",", animator.PlayedStates) : "");
    }

    public static string Describe(Material material)
    {
        return material.name + (material.mainTexture != null ? " texture " + material.mainTexture.name : "") +
               string.Join("", material.Colors.Select(c => " " + c.Key + "=" + c.Value));
    }
}
