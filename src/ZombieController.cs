/*
 * Drives one zombie through movement, attack and death, with sound. Start fixes the attack variant
 * and launches two endless coroutines: CorrectHeading, which steers, switches into attack at range
 * and applies damage, and SoundLoop, which plays voice clips. The public state methods set the
 * state, animation and steering tolerances that CorrectHeading reads. CorrectHeading and Update
 * share the fields correction and adjustAttackReady: the coroutine sets them and Update carries
 * them out frame by frame. GotoAttack plants an animation event that calls attackEvent at clip
 * end, which is how Attack is entered.
 */
using System;
using System.Collections;
using UnityEngine;

public class ZombieController : MonoBehaviour, IHitReceiver
{
    /// <summary>
    /// Only fast zombies get a countdown in Start, so only they alternate between Walk and
    /// HyperChase.
    /// </summary>
    public bool isFastZombie;
    public Sexes sex;
    GameController game;
    /// <summary>
    /// rotateSpeed is degrees per frame; runPassTime and turnRunTime are seconds.
    /// </summary>
    float rotateSpeed = 0.8f, runPassTime = 3, turnRunTime = 4;
    Animator anim;
    Rigidbody rbody;
    /// <summary>
    /// correction is the yaw still to turn, drained by Update; headingCorrection is a per-clip
    /// offset added to the target heading; the attack values come from the arrays below via
    /// attackIndex.
    /// </summary>
    float correction, headingCorrection, attackRange, attackNormalize, attackRotate;
    /// <summary>
    /// These three arrays run parallel to gotoAttack and attack: index i belongs to clip variant i,
    /// so all five need the same length.
    /// </summary>
    float[] attackRangeArray = new float[]{2.6f, 3.15f, 2.9f};
    float[] attackNormalizeArray = new float[]{2.2f, 2.85f, 2.7f};
    float[] attackRotationArray = new float[]{-2f, -4f, 7f};
    int attackIndex;
    States currentState;
    /// <summary>
    /// Timestamp passed by ref to GetDeltaAndUpdateLast, which yields the seconds since it was last
    /// set.
    /// </summary>
    DateTime lastUpdate;
    float countdown;
    BarricadeController attackedBarricade;
    CameraController cameraController;
    /// <summary>
    /// Set by CorrectHeading and cleared by Update after one repositioning.
    /// </summary>
    bool adjustAttackReady;
    AudioSource audioSource;
    string[] walkAnims = new string[] { "Zombie_Walk_F_1_Full_Loop", "Zombie_Walk_F_2_Full_Loop", "Zombie_Walk_F_3_Full_Loop", "Zombie_Walk_F_5_Full_Loop" };
    string[] chaseAnims = new string[] { "Zombie_Chase_1_Full_Loop", "Zombie_Chase_4_Full_Loop" };
    string[] hyperChase = new string[] { "Zombie_HyperChase_1", "Zombie_HyperChase_2" };
    string[] gotoAttack = new string[] { "Zombie_Stand_To_Atk_1", "Zombie_Stand_To_Atk_2", "Zombie_Stand_To_Atk_4" };
    string[] attack = new string[] { "Zombie_Atk_Loop_1", "Zombie_Atk_Loop_2", "Zombie_Atk_Loop_4" };
    /// <summary>
    /// Sound numbers are 1-based indexes into game.ZombieSounds; 0 means no sound.
    /// </summary>
    int[] soundArrayMaleWalk = { 1, 2, 3 };
    int[] soundArrayMaleGotoAttack = { 4, 5 };
    int[] soundArrayMaleRun = { 6, 7, 8, 9 };
    int[] soundArrayMaleAttack = { 10, 11, 12, 13, 14, 15, 16, 33, 34, 35, 36, 37 };
    int[] soundArrayFemaleWalk = { 17, 18, 19 };
    int[] soundArrayFemaleGotoAttack = { 20, 21 };
    int[] soundArrayFemaleRun = { 22, 23, 24, 25 };
    int[] soundArrayFemaleAttack = { 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37 };
    /// <summary>
    /// getSoundIndex reads male slots as walk, goto-attack, run and attack, but female slots 1 and
    /// 2 as run and goto-attack; intervals are seconds, probabilities are percent.
    /// </summary>
    float[] soundIntervalsMale = { 1, 1, 0.1f, 0.1f };
    float[] soundIntervalsFemale = { 1, 0.8f, 0.1f, 0.1f };
    float[] soundProbabilitiesMale = { 50, 75, 90, 95 };
    float[] soundProbabilitiesFemale = { 75, 90, 90, 90 };
    int[] soundArrayBlood = { 33, 34, 35 };
    /// <summary>
    /// Wait before the next SoundLoop attempt; playSound resets it and lengthens it by the length
    /// of any clip played.
    /// </summary>
    float currentSoundInterval;
    /// <summary>
    /// Both are retuned by each movement state: drift in degrees tolerated before steering, and
    /// seconds between CorrectHeading checks.
    /// </summary>
    float maxDifference = 2;
    float correctionInterval = 0.2f;
    bool missFirst;

    public enum Sexes
    {
        Male,
        Female
    }
    
    enum States
    {
        Idle,
        Walk,
        Chase,
        HyperChase,
        GotoAttack,
        Attack,
        BarricadeAttack,
        Dead
    }

    // Use this for initialization
    void Start()
    {
        Debug.Log("Animate.Start()");
        game = GameController.Instance;
        anim = GetComponent<Animator>();
        rbody = GetComponent<Rigidbody>();
        // spatialBlend 1 makes the sound fully 3D, so it pans and fades with the zombie's
        // position.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = 1;
        cameraController = game.Scenes["Camera"].GetComponent<CameraController>();
        // The int overload excludes the upper bound, giving variant 0, 1 or 2.
        attackIndex = UnityEngine.Random.Range(0, gotoAttack.Length);
        attackRange = attackRangeArray[attackIndex];
        attackNormalize = attackNormalizeArray[attackIndex];
        attackRotate = attackRotationArray[attackIndex];
        StartCoroutine(CorrectHeading());
        // The first sound comes after a random 0–2 s delay.
        currentSoundInterval = UnityEngine.Random.Range(0f, 2f);
        StartCoroutine(SoundLoop());

        if (isFastZombie)
        {
            // Int overload: a whole number of seconds from 1 to 4.
            countdown = UnityEngine.Random.Range(1, 5);
            lastUpdate = DateTime.UtcNow;
            // True for about half of fast zombies; such a zombie runs past the target once before
            // it may attack.
            missFirst = UnityEngine.Random.Range(0f, 2f) > 1f;
        }
    }

    /// <summary>
    /// An enum field defaults to Idle, so the first enable starts the idle clip; on later enables
    /// only a zombie still idle restarts it.
    /// </summary>
    void OnEnable()
    {
        if (currentState == States.Idle)
        {
            Idle();
        }
    }

    // Sound interval timer loop
    IEnumerator SoundLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(currentSoundInterval);
            playSound();
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        // A zombie already at a barricade keeps its first target, and a dead one ignores triggers.
        if (currentState != States.BarricadeAttack && currentState != States.Dead)
        {
            var barricade = collider.gameObject.GetComponent<BarricadeController>();
            if (barricade != null)
            {
                attackedBarricade = barricade;
                BarricadeAttack();
            }
        }
    }

    // Correct heading and handle passing of zombie target
    IEnumerator CorrectHeading()
    {
        while (true)
        {
            // The distance is measured before the wait, so the range check uses the position from
            // one interval earlier.
            float distance = Vector3.Distance(transform.position, game.zombieAttackTarget);
            yield return new WaitForSeconds(correctionInterval);
            if (currentState == States.GotoAttack)
            {
                // Do nothing:
                // Just wait for the animation to end and trigger the Attack.
            }
            else if (currentState == States.Attack)
            {
                // Determine damage
                float delta = game.GetDeltaAndUpdateLast(ref lastUpdate);
                game.AddHealth(game.attackHealthPerSecond * delta);
            }
            else if (currentState == States.BarricadeAttack)
            {
                // Determine damage
                if (attackedBarricade != null && attackedBarricade.isActiveAndEnabled)
                {
                    attackedBarricade.TakeHit();
                }
                else
                {
                    Walk();
                }
            }
            else if (currentState != States.Idle && currentState != States.Dead)
            {
                // missFirst keeps a fast zombie from attacking until it has run past once.
                if (!missFirst && distance < attackRange)
                {
                    GotoAttack();
                    GameObject itemHolder = GameObject.Find("ItemHolder");
                    if (itemHolder == null)
                    {
                        Debug.Log("itemHolder==null");
                    }
                    else
                    {
                        Debug.Log("ItemHolder pos=" + itemHolder.transform.position + " heading=" + itemHolder.transform.rotation.eulerAngles.y);
                    }                    
                    GameObject mainCamera = GameObject.Find("Main Camera");
                    if (mainCamera == null)
                    {
                        Debug.Log("mainCamera==null");
                    }
                    else
                    {
                        Debug.Log("MainCamera pos=" + mainCamera.transform.position + " heading=" + mainCamera.transform.rotation.eulerAngles.y);
                    }                    
                    // lastUpdate is reset here, so the first damage delta in Attack also covers
                    // the GotoAttack clip.
                    adjustAttackReady = true;
                    lastUpdate = DateTime.UtcNow;

                }
                else
                {
                    Quaternion heading = Quaternion.LookRotation(game.zombieAttackTarget - transform.position);
                    // Example: target heading 30 with headingCorrection -19 gives 11; at a yaw of
                    // 40, DeltaAngle is 29, which is over 20, so correction becomes -29 and Update
                    // turns 0.8° per frame back toward 11. Within the tolerance, an earlier
                    // correction keeps draining.
                    float yDif = Mathf.DeltaAngle(heading.eulerAngles.y + headingCorrection, transform.rotation.eulerAngles.y);
                    if (yDif > maxDifference || yDif < -maxDifference)
                    {
                        Debug.Log("heading=" + heading.eulerAngles.y + " actual=" + transform.rotation.eulerAngles.y + " yDif=" + yDif + " maxDifference=" + maxDifference);
                        correction = -yDif;
                    }

                    if (countdown > 0)
                    {
                        float delta = game.GetDeltaAndUpdateLast(ref lastUpdate);
                        countdown -= delta;
                        // Walk to HyperChase leaves countdown at or below zero, so the run lasts
                        // until the pass check below sets it again.
                        if (countdown <= 0 && isFastZombie)
                        {
                            if (currentState == States.Walk)
                            {
                                HyperChase();
                            }
                            else if (currentState == States.HyperChase)
                            {
                                Walk();
                                // After a run, the zombie walks for 4 s and may now attack.
                                countdown = turnRunTime;
                                missFirst = false;
                            }
                        }
                    }

                    if (currentState == States.HyperChase && countdown <= 0)
                    {
                        // A heading error beyond ±90° means the target is behind; 3 s later the
                        // block above switches back to Walk.
                        if (yDif > 90 || yDif < -90)
                        {
                            Debug.Log("Has passed");
                            countdown = runPassTime;
                            lastUpdate = DateTime.UtcNow;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Puts the zombie exactly attackNormalize from the target along its current offset. Example:
    /// target at origin, zombie at (3,0,4), 2.2 gives (1.32,0,1.76). It then faces the target and
    /// adds the variant's yaw offset.
    /// </summary>
    void adjustDistanceToTarget()
    {
        transform.position -= game.zombieAttackTarget;
        transform.position = transform.position.normalized * attackNormalize;
        transform.position += game.zombieAttackTarget;
        transform.LookAt(game.zombieAttackTarget);
        Vector3 rot = transform.rotation.eulerAngles;
        rot.y += attackRotate;
        transform.rotation = Quaternion.Euler(rot);
        correction = 0; // We turned zombie to hit target, now it should face target
    }


    // Update is called once per frame
    void Update()
    {
        // correct heading
        if (currentState != States.Idle)
        {
            // At most rotateSpeed per frame, so the turn rate follows the frame rate; a remainder
            // under 0.8° is left unturned.
            if (correction > rotateSpeed)
            {
                transform.Rotate(new Vector3(0, rotateSpeed, 0));
                correction -= rotateSpeed;
            } else if (correction < -rotateSpeed)
            {
                transform.Rotate(new Vector3(0, -rotateSpeed, 0));
                correction += rotateSpeed;
            }
        }

        if (adjustAttackReady)
        {
            adjustDistanceToTarget();
            adjustAttackReady = false;
        }
    }

    /** API METHODS -> CALLED BY MAINTHREAD TO CONTROL ZOMBIE **/

    public void Walk() // API <- MainThread
    {
        Debug.Log("Walk");
        string anim = walkAnims[UnityEngine.Random.Range(0, walkAnims.Length)];
        // A random start point in the clip keeps zombies that play the same clip out of step.
        GetComponent<Animator>().Play(anim, -1, UnityEngine.Random.Range(0, 0.9f));
        currentState = States.Walk;
        // The walk clips do not drift, so an offset left by a run clip is dropped.
        headingCorrection = 0;
        // A loose 20° tolerance checked every 0.5 s.
        maxDifference = 20;
        correctionInterval = 0.5f;
    }

    public void Chase() // API <- MainThread
    {
        Debug.Log("Chase");
        string anim = chaseAnims[UnityEngine.Random.Range(0, chaseAnims.Length)];
        GetComponent<Animator>().Play(anim, -1, UnityEngine.Random.Range(0, 0.9f));
        currentState = States.Chase;
        // Only these clips set headingCorrection; other chase clips keep the value left by an
        // earlier state.
        if (anim == "Zombie_Chase_4_Full_Loop") {
            headingCorrection = -19;
        }
        maxDifference = 20;
        correctionInterval = 0.5f;
    }

    public void HyperChase() // API <- MainThread
    {
        Debug.Log("HyperChase");
        string anim = hyperChase[UnityEngine.Random.Range(0, hyperChase.Length)];
        GetComponent<Animator>().Play(anim, -1, UnityEngine.Random.Range(0, 0.9f));
        currentState = States.HyperChase;
        playSound();
        // Only this clip sets headingCorrection; the other keeps the earlier value.
        if (anim == "Zombie_HyperChase_1")
        {
            headingCorrection = 10;
        }
        correctionInterval = 0.5f;
        // A tight 5° tolerance, so a running zombie is steered more closely.
        maxDifference = 5;
    }
    

    public void GotoAttack()
    {
        Debug.Log("GotoAttack");
        currentState = States.GotoAttack;
        playSound();
        string anim = gotoAttack[attackIndex];
        GetComponent<Animator>().Play(anim, -1);

        // Set attackEvent() callback to be called at clip end
        AnimationClip clip = getClipByName(this.anim.runtimeAnimatorController, anim);
        AnimationEvent evt = new AnimationEvent();
        evt.time = clip.length;
        evt.functionName = "attackEvent";
        clip.AddEvent(evt);
    }

    public void BarricadeAttack()
    {
        string anim = attack[attackIndex];
        Debug.Log("BarricadeAttack: " + anim);
        GetComponent<Animator>().Play(anim, -1);
        currentState = States.BarricadeAttack;
        // Faces the world origin, not the barricade.
        transform.LookAt(Vector3.zero);
    }

    /// <summary>
    /// Returns the first clip with a matching name, or null if none matches.
    /// </summary>
    AnimationClip getClipByName(RuntimeAnimatorController controller, string name)
    {
        foreach (AnimationClip clip in controller.animationClips)
            if (clip.name == name)
                return clip;
        return null;
    }

    void attackEvent()
    {
        Debug.Log("attackEvent");
        // With a civilian item present, the zombie stays in GotoAttack, dealing no damage, and 2 s
        // later marks the civilian dead.
        if (game.CiviliansItem != null)
        {            
            Invoke("civilianDies", 2);
        }
        else
        {
            currentState = States.Attack;
            cameraController.RedCoverOn(true, this);
        }
    }

    void civilianDies()
    {
        game.isCivilianDead = true;
    }

    public void Idle() // API <- MainThread
    {
        GetComponent<Animator>().Play("Zombie_Idle_1-v2", -1, UnityEngine.Random.Range(0, 1.0f));
        currentState = States.Idle;
    }

    public void Hit() // API <- MainThread | IHitReceiver <- CameraController
    {
        // Dead ends every CorrectHeading branch and trigger handling; SoundLoop goes silent
        // because getSoundIndex has no Dead case.
        currentState = States.Dead;
        // A dead zombie no longer turns.
        correction = 0;
        Debug.Log("Zombie.Hit()");
        anim.Play("Zombie_Death_Back_Mid_1");
        bloodSound();
        cameraController.RedCoverOn(false, this);
    }


    /// <summary>
    /// The interval is set before the roll, so a silent turn still waits. Example: a male walker
    /// waits 1 s and sounds on a roll of 0–49 out of 0–99, a 50% chance.
    /// </summary>
    void playSound()
    {
        var index = getSoundIndex();
        currentSoundInterval = index.interval;

        if (index.index > 0)
        {
            float rnd = UnityEngine.Random.Range(0, 100);
            if (rnd < index.probability)
            {
                playSound(index.index);
            }
        }
    }

    /// <summary>
    /// Blood sounds skip the probability roll.
    /// </summary>
    void bloodSound()
    {
        var index = getRandomEntry(soundArrayBlood);
        playSound(index);
    }

    void playSound(int index)
    {
        if (game.Settings["Sound"])
        {
            // Example: a 1 s interval plus a 2.3 s clip puts the next attempt 3.3 s later.
            AudioClip clip = game.ZombieSounds[index - 1];
            if (clip != null)
            {
                currentSoundInterval += clip.length;
                audioSource.PlayOneShot(clip);
            }
        }
    }

    ZombieSoundIndex getSoundIndex()
    {
        if (sex == Sexes.Male)
        {
            switch (currentState)
            {
                case States.Walk:
                case States.Chase:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayMaleWalk), soundIntervalsMale[0], soundProbabilitiesMale[0]);
                case States.GotoAttack:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayMaleGotoAttack), soundIntervalsMale[1], soundProbabilitiesMale[1]);
                case States.HyperChase:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayMaleRun), soundIntervalsMale[2], soundProbabilitiesMale[2]);
                case States.Attack:
                case States.BarricadeAttack:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayMaleAttack), soundIntervalsMale[3], soundProbabilitiesMale[3]);
            }
        }
        else
        {
            switch (currentState)
            {
                case States.Walk:
                case States.Chase:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayFemaleWalk), soundIntervalsFemale[0], soundProbabilitiesFemale[0]);
                case States.HyperChase:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayFemaleRun), soundIntervalsFemale[1], soundProbabilitiesFemale[1]);
                case States.GotoAttack:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayFemaleGotoAttack), soundIntervalsFemale[2], soundProbabilitiesFemale[2]);
                case States.Attack:
                case States.BarricadeAttack:
                    return new ZombieSoundIndex(getRandomEntry(soundArrayFemaleAttack), soundIntervalsFemale[3], soundProbabilitiesFemale[3]);
            }          
        }
        // Idle and Dead have no sound; the next attempt comes in 100 s.
        return new ZombieSoundIndex(0, 100, 0);
    }


    int getRandomEntry(int[] array)
    {
        // Uniform pick; the int overload never returns array.Length.
        return array[UnityEngine.Random.Range(0, array.Length)];
    }
}

/// <summary>
/// Carries a 1-based sound number, the seconds until the next attempt, and a percent chance.
/// </summary>
class ZombieSoundIndex
{
    public int index;
    public float interval;
    public float probability;

    public ZombieSoundIndex(int x, float i, float p)
    {
        index = x;
        interval = i;
        probability = p;
    }
}
