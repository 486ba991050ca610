/*
 * Checks that the settings sliders set the volumes shown, stored and heard, and that the Exit
 * button flips the panel before quitting.
 */
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsSceneTests : SceneTest
{
    [Fact]
    public void SlidersSetTheVolumesWhichComeBackAtTheNextStart()
    {
        Do("click Settings");
        Assert.Equal("100%", Text("SfxLabel"));
        Do("slide SfxSlider 0.5");
        Assert.Equal("50%", Text("SfxLabel"));
        Assert.Equal(0.5f, AudioManager.Instance.SfxVolume);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("vol_sfx"));
        // The master change goes through Player.Run, so it is stored before the scene is rebuilt
        // from the saved preferences.
        Player.Run(new StringReader("slide MasterSlider 0.25"));

        Player.Reset();
        Program.BuildScene(Seed);
        Player.Wait(1f);
        // On restart the music plays at the stored master volume of 0.25.
        Assert.Contains("sound: music at 0.25", Output.ToString());
        Do("click Settings");
        Assert.Equal(0.5f, Find("SfxSlider").GetComponent<Slider>().value);
        Assert.Equal("25%", Text("MasterLabel"));
    }

    [Fact]
    public void ExitFlipsThePanelOutThenQuits()
    {
        Do("click Settings");
        // Execute returns false once the game has quit, after the flip has left the panel on edge
        // at 270°.
        Assert.False(Player.Execute("click Exit"));
        Assert.Equal(270f, Find("Panel").transform.localEulerAngles.y);

        // Exit while the panel still flips open turns it on to the edge, not round the other way.
        Player.Reset();
        Program.BuildScene(Seed);
        Player.Wait(1f);
        Find("Settings").GetComponent<Button>().onClick.Invoke();
        Player.Wait(0.1f);
        Find("ExitButton").GetComponent<Button>().onClick.Invoke();
        Player.Wait(0.1f);
        // Exit pressed mid-opening turns the panel from where it is back toward 270°, so its angle
        // stays between 270° and 330°.
        Assert.InRange(Find("Panel").transform.localEulerAngles.y, 270f, 330f);
        Assert.False(Player.Execute("wait 0"));
        Assert.Equal(270f, Find("Panel").transform.localEulerAngles.y, 3);
    }

    [Fact]
    public void WithoutAMixerEffectsFollowSfxMusicFollowsMusicAndAllFollowMaster()
    {
        Do("click Settings", "slide MasterSlider 0.5", "slide SfxSlider 0.5", "slide MusicSlider 0.4", "click Easy");
        // Effects play at master × sfx, 0.5 × 0.5 = 0.25. Music keeps its own 0.4, and master is
        // applied through the listener.
        Assert.Contains("sound: select at 0.25", Output.ToString());
        Assert.Equal(0.4f, Find("Music").GetComponent<AudioSource>().volume);
        Assert.Equal(0.5f, AudioListener.volume);
    }
}
