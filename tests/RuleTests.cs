/*
 * Checks the rules without a world: label text, the status line, colours and hotkey matching.
 * xUnit makes a new RuleTests for every test, so the constructor binds the settings to a fresh
 * ConfigFile and each test starts from the defaults.
 */
using BepInEx.Configuration;
using UnityEngine;
using ValheimMods.Shared;
using Xunit;

namespace StabilityView.Tests;

public class RuleTests
{
    private static readonly MaterialInfo s_wood = new() { Max = 100f, Min = 10f };

    public RuleTests() => Settings.Bind(new ConfigFile());

    [Fact]
    public void PieceLabelsKeepOneDecimalAndSignTheChange()
    {
        // Whole numbers print with no decimal and others with one; a change adds a signed second
        // line, and a new piece shows "new" instead.
        Assert.Equal("12/100", Labels.Piece("Wood", 12f, s_wood, null, false).Plain);
        Assert.Equal("12.3/100\n+2.5", Labels.Piece("Wood", 12.34f, s_wood, 2.5f, false).Plain);
        Assert.Equal("12/100\n-1", Labels.Piece("Wood", 12f, s_wood, -1f, false).Plain);
        Assert.Equal("12/100\nnew", Labels.Piece("Wood", 12f, s_wood, null, true).Plain);
        var decrease = ColorUtility.ToHtmlStringRGB(Labels.DecreaseColor);
        Assert.EndsWith($"\n<color=#{decrease}>-1</color>", Labels.Piece("Wood", 12f, s_wood, -1f, false).Rich);
    }

    [Fact]
    public void StatusNamesOnlyWhatWasLeftOut()
    {
        Assert.Equal("StabilityView: 3 shown", Labels.Status(3, 0, 0, false, false));
        // Zero counts are left out of the status, and the shortcut prints as its modifiers, then
        // the main key.
        Assert.Equal("StabilityView: 3 shown · 2 beyond 30 m · changes since manual snapshot (LeftShift+F8 clears)",
            Labels.Status(3, 0, 2, true, true));
    }

    [Fact]
    public void ColoursFadeFromRedToGreenAndTurnBlueAtTheMaximum()
    {
        Assert.Equal(Stability.MaxColor, Stability.ColorFor(100f, s_wood));
        Assert.Equal(new Color(1f, 0.25f, 0.2f), Stability.ColorFor(5f, s_wood));
        // 55 is half-way between Wood's minimum 10 and maximum 100 and gives yellow; 5, below the
        // minimum, gives red.
        Assert.Equal(new Color(1f, 0.9f, 0.2f), Stability.ColorFor(55f, s_wood));
        // Equal minimum and maximum give a ratio of 1 even at zero support.
        Assert.Equal(1f, Stability.Ratio(0f, new MaterialInfo { Max = 10f, Min = 10f }));
        Assert.Equal(Labels.NewColor, Labels.ChangeColor(-3f, true));
        Assert.Equal(Labels.DecreaseColor, Labels.ChangeColor(0f, false));
    }

    [Fact]
    public void HotkeysNeedExactlyTheirModifiers()
    {
        Input.Press(KeyCode.LeftShift, KeyCode.F8);
        Engine.Step();
        Assert.True(Hotkeys.Pressed(Settings.ClearSnapshot));
        Assert.False(Hotkeys.Pressed(Settings.TakeSnapshot));
        // An extra modifier stops plain F8 from matching.
        Input.Press(KeyCode.RightControl, KeyCode.F8);
        Engine.Step();
        Assert.False(Hotkeys.Pressed(Settings.TakeSnapshot));
        Input.Press(KeyCode.F8);
        Engine.Step();
        Assert.True(Hotkeys.Pressed(Settings.TakeSnapshot));
        Assert.False(Hotkeys.Pressed(Settings.ClearSnapshot));
    }
}
