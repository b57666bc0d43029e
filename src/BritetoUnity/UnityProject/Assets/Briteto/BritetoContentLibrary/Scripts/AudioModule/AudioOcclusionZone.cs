/*
 * Crossfades two sets of audio sources when a collider tagged "Player" enters or leaves this
 * object's trigger. Awake records each source's authored volume in a SrcData and silences the
 * enable set. Entering runs a coroutine that ramps a shared lerpValue toward 1, fading the enable
 * set up to its recorded volume and the disable set down to silence; leaving ramps lerpValue back
 * toward 0. Each trigger stops the other direction's routine, and both routines share lerpValue,
 * so a reversal mid-fade carries on from the current blend instead of jumping.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class SrcData
{
    public AudioSource src;
    [HideInInspector]
    public float vol;

    /// <summary>
    /// The source must be non-null. Its volume at this moment becomes the full-volume target for
    /// every later fade.
    /// </summary>
    public SrcData(AudioSource nSrc)
    {
        this.src = nSrc;
        this.vol = this.src.volume;
    }
}

public class AudioOcclusionZone : Briteto.BritetoBehaviour
{
    [SerializeField]
    private float lerpTime = 2f;
    [SerializeField, Tooltip("Sounds to enable when inside the volume")]
    private AudioSource[] enableSounds;
    [SerializeField, Tooltip("Sounds to disable when inside the volume")]
    private AudioSource[] disableSounds;

    private SrcData[] enableData;
    private SrcData[] disableData;

    /// <summary>
    /// Blend position shared by both coroutines. At 0 the enable set is silent and the disable set
    /// is at its recorded volume; at 1 the two are swapped.
    /// </summary>
    private float lerpValue;

    private Coroutine enterRoutine;
    private Coroutine leaveRoutine;

    protected override void Awake()
    {
        enableData = new SrcData[enableSounds.Length];
        disableData = new SrcData[disableSounds.Length];

        for(int i = 0; i < enableSounds.Length; i++)
        {
            enableData[i] = new SrcData(enableSounds[i]);
            // The volume is zeroed only after the snapshot, so the source starts silent while its
            // SrcData keeps the authored level.
            enableSounds[i].volume = 0;
        }
        for(int i = 0; i < disableSounds.Length; i++)
        {
            disableData[i] = new SrcData(disableSounds[i]);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Stopping the opposite routine keeps two coroutines from pushing lerpValue in
            // opposite directions on the same frame.
            if (leaveRoutine != null) StopCoroutine(leaveRoutine);
            enterRoutine = StartCoroutine(EnterOcclusionZone());
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (enterRoutine != null) StopCoroutine(enterRoutine);
            leaveRoutine = StartCoroutine(LeaveOcclusionZone());
        }
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        foreach (var a in enableSounds)
        {
            if (a)
            {
                Gizmos.DrawLine(transform.position, a.transform.position);
            }
        }
        Gizmos.color = Color.red;
        foreach (var a in disableSounds)
        {
            if (a)
            {
                Gizmos.DrawLine(transform.position, a.transform.position);
            }
        }
    }

    IEnumerator EnterOcclusionZone()
    {
        while (lerpValue <= 1)
        {
            foreach(var i in enableData)
            {
                i.src.volume = Mathf.Lerp(0, i.vol, lerpValue);
            }
            foreach(var i in disableData)
            {
                i.src.volume = Mathf.Lerp(i.vol, 0f, lerpValue);
            }
            // With lerpTime 2 at 60 fps, each frame adds about 0.0083, so a full fade from 0 takes
            // about 120 frames, or 2 seconds.
            lerpValue += (Time.deltaTime / lerpTime);
            yield return null;
        }
        // Clamps the overshoot left by the last increment. The volumes were last set on the pass
        // before the value passed 1.
        lerpValue = 1;
    }

    IEnumerator LeaveOcclusionZone()
    {
        while (lerpValue >= 0)
        {
            foreach (var i in enableData)
            {
                i.src.volume = Mathf.Lerp(0, i.vol, lerpValue);
            }
            foreach (var i in disableData)
            {
                i.src.volume = Mathf.Lerp(i.vol, 0f, lerpValue);
            }
            lerpValue -= Time.deltaTime / lerpTime;
            yield return null;
        }
        // Mirrors the enter routine's clamp for the downward ramp.
        lerpValue = 0;
    }
}
