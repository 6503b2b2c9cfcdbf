using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class AudioTests
{
    static AudioPlayer Player()
    {
        GameController game = World.Start();
        game.GotoScreen("Help");
        foreach (string name in new[] { "A", "B", "C", "Long" })
            game.AudioPlayer.SoundEffects[name] = AudioClip.Create(name, name == "Long" ? 441000 : 44100, 1, 44100, false);
        Engine.Run(1.5f);
        return game.AudioPlayer;
    }

    static AudioSource Source(int index)
    {
        // The index follows GetComponents order on the controller, which the tests rely on:
        // effects at 0, music at 1.
        return GameController.Instance.GetComponents<AudioSource>()[index];
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ButtonClickPlaysItsSoundWhileSoundIsOn(bool on)
    {
        AudioPlayer player = Player();
        GameController.Instance.Settings["Sound"] = on;
        // Click1 is pointed at the 10 s clip, so with sound on the effect is still playing 2 s
        // after the click; with sound off nothing may start.
        player.SoundEffects["Click1"] = player.SoundEffects["Long"];
        Commands.Run("click Back");
        Engine.Run(2);
        Assert.Equal(on, Source(0).isPlaying);
    }

    [Fact]
    public void PlaySoundPlaysAnEffectAndIgnoresAnUnknownName()
    {
        AudioPlayer player = Player();
        player.PlaySound("Gong1");
        Assert.True(Source(0).isPlaying);
        Engine.Run(1);
        // Gong1 is not added by Player(), so it must already be a known effect; the later check
        // only needs the unknown name to start no clip.
        player.PlaySound("Nothing");
        Assert.False(Source(0).isPlaying);
    }

    [Fact]
    public void SequencePlaysTheClipsInOrderAndCallsDoneOnce()
    {
        AudioPlayer player = Player();
        int done = 0;
        player.PlayMusicSequence(new[] { "A", "B" }, s => done++, false);
        Assert.Equal("A", Source(1).clip.name);
        // At 1.5 s the 1 s clip A is over and B is half played; done is still 0 because the
        // listener waits for the end of the last clip.
        Engine.Run(1.5f);
        Assert.Equal(("B", 0), (Source(1).clip.name, done));
        Engine.Run(3);
        Assert.Equal((false, 1), (Source(1).isPlaying, done));
    }

    [Theory]
    [InlineData(false, "ABCABC")]
    [InlineData(true, "BACABC")]
    public void RepeatWrapsAroundAndRandomNeverRepeatsTheCurrentClip(bool random, string order)
    {
        Player().PlayMusicRepeat(new[] { "A", "B", "C" }, random);
        // Samples the music clip at 0.5, 1.5 … 5.5 s, the middle of each 1 s clip; in order mode C
        // wraps back to A, and the expected random order never puts a letter after itself.
        Assert.Equal(order, string.Concat(Enumerable.Range(0, 6).Select(i => { Engine.Run(i == 0 ? 0.5f : 1); return Source(1).clip.name; })));
    }

    [Fact]
    public void ANewSequenceAPauseOrAStopStartsNoOtherTrackAndResumeGoesOn()
    {
        AudioPlayer player = Player();
        player.PlayMusicSequence(new[] { "A", "B" }, null, false);
        Engine.Run(0.5f);
        // The new sequence replaces A, B after 0.5 s, so at 1.2 s C is 0.7 s in and still playing.
        player.PlayMusicSequence(new[] { "C", "B", "A" }, null, false);
        Engine.Run(0.7f);
        Assert.Equal(("C", true), (Source(1).clip.name, Source(1).isPlaying));
        // A zero-length fade pauses at once; 1 s later C is still the clip and no following track
        // has started.
        player.StopMusic(0, true);
        Engine.Run(1);
        Assert.Equal(("C", false), (Source(1).clip.name, Source(1).isPlaying));
        // C had 0.3 s left, so 0.5 s after resuming the sequence has moved on to B.
        player.ResumeMusic(0);
        Engine.Run(0.5f);
        Assert.Equal(("B", true), (Source(1).clip.name, Source(1).isPlaying));
        // A stop rather than a pause, over 1 s: after 1.5 s the source is silent and A never
        // follows.
        player.StopMusic(1, false);
        Engine.Run(1.5f);
        Assert.False(Source(1).isPlaying);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StopFadesOutThenPausesOrStopsAndResumeFadesBackIn(bool onPause)
    {
        AudioPlayer player = Player();
        AudioSource music = Source(1);
        player.PlayMusic("Long", null);
        player.StopMusic(1, onPause);
        Engine.Run(0.5f);
        Assert.InRange(music.volume, 0.1f, 0.3f);
        Assert.True(music.isPlaying);
        Engine.Run(1);
        Assert.False(music.isPlaying);
        // ResumeMusic returns true only after a pause; after a stop it returns false and the
        // volume stays at 0.
        Assert.Equal(onPause, player.ResumeMusic(1));
        Engine.Run(0.3f);
        Assert.Equal(onPause, music.isPlaying);
        Assert.InRange(music.volume, 0, onPause ? 0.4f : 0);
        Engine.Run(1);
        Assert.InRange(music.volume, onPause ? 0.7f : 0, onPause ? 0.75f : 0);
        // About 1 s played before the pause plus 9.8 s after resuming exceed Long's 10 s, so the
        // clip ends on its own.
        Engine.Run(8.5f);
        Assert.False(music.isPlaying);
    }
}
