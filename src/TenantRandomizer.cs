/*
 * Drives ambient tenant chatter: five independent Invoke chains each play a random clip on their
 * own source after a random delay, while one looping clip runs underneath. Every frame all six
 * sources get a volume from the camera's zoom. The muted flag forces that volume to zero and stops
 * the chains from starting new clips, though the chains keep rescheduling.
 */
using UnityEngine;

public class TenantRandomizer : MonoBehaviour {

    [Header("Audio Sources")]
    public AudioSource TenantSource1;
    public AudioSource TenantSource2;
    public AudioSource TenantSource3;
    public AudioSource TenantSource4;
    public AudioSource TenantSource5;
    public AudioSource TenantLoopSource;

    [Header("Audio Clips")]
    public AudioClip[] TenantClip1;
    public AudioClip[] TenantClip2;
    public AudioClip[] TenantClip3;
    public AudioClip[] TenantClip4;
    public AudioClip[] TenantClip5;
    public AudioClip[] TenantLoop;

    [Header("Camera")]
    public Camera orthoCamera;

    [Header("Values")]
    public bool muted = true;
    int waitTime;
    public int minTime;
    public int maxTime;

    public float minVolume;
    public float maxVolume;

    float maxOrthoDistance = 200.0f;
    float orthoGain = 2f;

    void Update()
    {
        // A smaller orthographic size means a closer zoom and louder sound: size 50 gives 2 × (1 −
        // 0.25) = 1.5, size 150 gives 0.5, size 200 gives 0.
        float volume = orthoGain * (1 - orthoCamera.orthographicSize / maxOrthoDistance);
        if(muted){
            volume = 0;
        }
        TenantSource1.volume = volume;
        TenantSource2.volume = volume;
        TenantSource3.volume = volume;
        TenantSource4.volume = volume;
        TenantSource5.volume = volume;
        TenantLoopSource.volume = volume;
    }

    void Start(){
        Invoke("PlayTenant1",Random.Range(minTime,maxTime));
        Invoke("PlayTenant2", Random.Range(minTime, maxTime));
        Invoke("PlayTenant3", Random.Range(minTime, maxTime));
        Invoke("PlayTenant4", Random.Range(minTime, maxTime));
        Invoke("PlayTenant5", Random.Range(minTime, maxTime));
        // The loop starts regardless of muted; only its volume follows the flag.
        TenantLoopSource.clip = TenantLoop[Random.Range(0, TenantLoop.Length)];
        TenantLoopSource.Play();
    }

    void PlayTenantN(AudioSource source, AudioClip[] clips){
        if(muted)
        {
            return;
        }

        if(clips.Length == 0){
            return;
        }

        source.clip = clips[Random.Range(0,clips.Length)];
        if(source.clip == null){
            return;
        }

        // A clip that is still loading or failed to load is skipped this round; the chain tries
        // again with a new random pick after its next delay.
        if (source.clip.loadState == AudioDataLoadState.Loaded){
            source.Play();
        }
        else if (source.clip.loadState == AudioDataLoadState.Unloaded){
            source.clip.LoadAudioData();
            source.Play();
        }
    }

    void PlayTenant1(){
        PlayTenantN(TenantSource1,TenantClip1);
        // Rerolled every time, so intervals vary, unlike the horn randomizer; the shared field
        // only holds the latest roll and is used at once.
        waitTime = Random.Range(minTime,maxTime);
        Invoke("PlayTenant1", waitTime);
    }
    void PlayTenant2()
    {
        PlayTenantN(TenantSource2, TenantClip2);
        waitTime = Random.Range(minTime, maxTime);
        Invoke("PlayTenant2", waitTime);
    }
    void PlayTenant3()
    {
        PlayTenantN(TenantSource3, TenantClip3);
        waitTime = Random.Range(minTime, maxTime);
        Invoke("PlayTenant3", waitTime);
    }
    void PlayTenant4()
    {
        PlayTenantN(TenantSource4, TenantClip4);
        waitTime = Random.Range(minTime, maxTime);
        Invoke("PlayTenant4", waitTime);
    }
    void PlayTenant5()
    {
        PlayTenantN(TenantSource5, TenantClip5);
        waitTime = Random.Range(minTime, maxTime);
        Invoke("PlayTenant5", waitTime);
    }


}
