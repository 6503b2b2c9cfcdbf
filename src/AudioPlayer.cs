/*
 * Plays sound effects and music clips looked up by name in SoundEffects, on two AudioSource
 * components that Start adds, so Start must run before any play or stop call. Music sequences
 * advance by a timed Invoke of done, which calls whenDoneCurrent. For a sequence that callback is
 * next, which moves to the following or a random index, wraps when repeating, or clears sequence
 * and fires whenDoneAll. StopMusic cancels that timer and ResumeMusic schedules it again. Fades
 * run as coroutines that share the isfadeIn and isfadeOut flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class AudioPlayer : MonoBehaviour
{
    /// <summary>
    /// An absent key throws inside the try blocks of PlaySound and PlayMusic, so the call only logs
    /// an error.
    /// </summary>
    public Dictionary<string, AudioClip> SoundEffects = new Dictionary<string, AudioClip>();

    /// <summary>
    /// Normalized to 0..1
    /// </summary>
    public float MusicVolume = 0.7f;

    /// <summary>
    /// Normalized to 0..1
    /// </summary>
    public float SoundVolume = 0.1f;

    private AudioSource audioSource;
    private AudioSource musicSource;
    private GameController game;

    private int currentIndex;
    private UnityAction<string> whenDoneCurrent;
    private UnityAction<string> whenDoneAll;
    private string[] sequence;
    private bool isRepeat;
    private bool isRandom;
    /// <summary>
    /// Set by StopMusic, because a paused source reports isPlaying false and ResumeMusic still has
    /// to find it.
    /// </summary>
    private bool isOnPause;

    /// <summary>
    /// Starting either fade clears the other flag, which ends the other coroutine's loop on its
    /// next frame; a fade-out ended this way skips its pause or stop.
    /// </summary>
    private bool isfadeIn;
    private bool isfadeOut;

    // Use this for initialization
    void Start()
    {
        game = GameController.Instance;
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.playOnAwake = false;
    }

    public void PlaySound(string name)
    {
        try
        {
            audioSource.volume = SoundVolume;
            audioSource.PlayOneShot(SoundEffects[name]);
        }
        catch (Exception e)
        {
            Debug.Log("Error playing sound: " + name);
        }
    }

    public void StopSound(float fadeOutSeconds)
    {
        if (fadeOutSeconds > 0)
        {
            try
            {
                StartCoroutine(fadeOut(fadeOutSeconds, audioSource, false));
            }
            catch(Exception e)
            {
                //hide the exception 
            }
        }
        else
        {
            audioSource.Stop();
        }
    }

    public void PlayMusicRepeat(string[] sequence, bool random)
    {
        PlayMusicSequence(sequence, null, random);

        // Set after PlayMusicSequence because that method resets both flags; next reads them only
        // when the first track's done fires.
        isRepeat = true;
        isRandom = random;
    }
    
    public void PlayMusicSequence(string[] sequence, UnityAction<string> whenDone, bool random)
    {
        if (random)
        {
            shuffle(sequence);
        }

        // Here random only shuffles the array once; next picks random indexes only when
        // PlayMusicRepeat sets isRandom afterwards.
        isRandom = false;
        isRepeat = false;
        this.sequence = sequence;
        currentIndex = 0;
        whenDoneAll = whenDone;
        // An empty array throws IndexOutOfRangeException here, as this method has no try block.
        PlayMusic(sequence[currentIndex], new UnityAction<string>(this.next));
    }

    public void PlayMusic(string name, UnityAction<string> whenDone)
    {
        try
        {
            AudioClip clip = SoundEffects[name];

            musicSource.volume = MusicVolume;
            musicSource.clip = clip;
            musicSource.Play();

            whenDoneCurrent = whenDone;
            // Each track chains to the next through done after the clip's length in seconds; the
            // done of a track that was still playing is dropped.
            CancelInvoke("done");
            Invoke("done", clip.length);
        }
        catch (Exception e)
        {
            Debug.Log("Error playing music: " + name);
        }
    }

    public void StopMusic(float fadeOutSeconds, bool onPause)
    {
        if(musicSource.isPlaying)
        {
            // No next track while stopped or paused; ResumeMusic schedules done again.
            CancelInvoke("done");
            if (fadeOutSeconds > 0)
            {
                try
                {
                    StartCoroutine(fadeOut(fadeOutSeconds, musicSource, onPause));
                }
                catch (Exception e)
                {
                    //hide the exception 
                }
            }
            else
            {
                if (onPause)
                {
                    musicSource.Pause();
                }
                else
                {
                    musicSource.Stop();
                    // Clearing sequence makes any pending next return at once.
                    this.sequence = null;
                }
            }

            this.isOnPause = onPause;
        }
    }

    /// <summary>
    /// Returns true if something to be resumed
    /// </summary>
    public bool ResumeMusic(float fadeInSeconds)
    {
        // isPlaying also covers a source that is still fading out; fading it in clears isfadeOut,
        // so that fade-out never pauses or stops it.
        if (this.isOnPause || musicSource.isPlaying)
        {
            if (fadeInSeconds > 0)
            {
                try
                {
                    StartCoroutine(fadeIn(fadeInSeconds, musicSource, MusicVolume));
                }
                catch (Exception e)
                {
                    //hide the exception 
                }
            }
            else
            {
                musicSource.volume = MusicVolume;

                if (!musicSource.isPlaying)
                {
                     musicSource.Play();
                }
            }

            // The track goes on where it was, so done comes when its rest has played.
            CancelInvoke("done");
            // Example: a 180 s clip paused at 60 s schedules done in 120 s.
            Invoke("done", musicSource.clip.length - musicSource.time);
            return true;
        }

        return false;
    }

    private void done()
    {
        if (whenDoneCurrent != null)
        {
            whenDoneCurrent(string.Empty);
        }
    }

    private void next(string s)
    {
        if(this.sequence == null) //it was stoped
        {
            return;
        }

        if(isRandom)
        {
            // getRandom stays below Length and avoids the current index, so random mode never
            // passes the end and keeps playing.
            currentIndex = getRandom(0, sequence.Length, currentIndex);
        }
        else
        {
            currentIndex++;
        }
        

        if (currentIndex < sequence.Length)
        {
            PlayMusic(sequence[currentIndex], new UnityAction<string>(this.next));
            return;
        }

        if (this.isRepeat)
        {
            currentIndex = 0;
            PlayMusic(sequence[currentIndex], new UnityAction<string>(this.next));
            return;
        }

        this.sequence = null;

        if (whenDoneAll != null)
        {
            whenDoneAll(string.Empty);
            whenDoneAll = null;
        }

    }

    /// <summary>
    /// The upper bound is exclusive; for example, from 0, to 4, avoid 2 draws until it gets 0, 1 or
    /// 3, and a range of a single value returns from.
    /// </summary>
    private int getRandom(int from, int to, int avoid)
    {
        if (to - from <= 1)
        {
            return from;
        }

        int r;
        do
        {
            r = UnityEngine.Random.Range(from, to);
        } while (r == avoid);

        return r;
    }

    /// <summary>
    /// Swaps each position with one drawn from the whole array, reordering the caller's array in
    /// place.
    /// </summary>
    private void shuffle(string[] deck)
    {
        for(int i = 0; i < deck.Length; i++)
        {
            string o = deck[i];
            int j = UnityEngine.Random.Range(0, deck.Length);
            deck[i] = deck[j];
            deck[j] = o;
        }
    }

    /// <summary>
    /// Fades the source out, then pauses or stops it.
    /// </summary>
    /// <param name="seconds"></param>
    /// <param name="source"></param>
    private IEnumerator fadeOut(float seconds, AudioSource source, bool pause)
    {
        this.isfadeIn = false;
        this.isfadeOut = true;

        // Volume falls by deltaTime/seconds each frame, so with seconds 2 a volume of 0.7 reaches
        // zero in about 1.4 s.
        while(isfadeOut && source.volume > 0)
        {
            source.volume -= Time.deltaTime / seconds;

            yield return null;
        }

        if(isfadeOut)
        {
            if (pause)
            {
                source.Pause();
            }
            else
            {
                source.Stop();
            }
        }
    }

    private IEnumerator fadeIn(float seconds, AudioSource source, float volumen)
    {
        this.isfadeIn = true;
        this.isfadeOut = false;

        if (!source.isPlaying)
        {
            source.Play();
        }

        // Volume rises from its current level, so the last step can slightly pass the target.
        while (isfadeIn && source.volume < volumen)
        {
            source.volume += Time.deltaTime / seconds;

            yield return null;
        }
    }
}
