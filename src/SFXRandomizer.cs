/*
 * Plays a random horn clip at random volume and stereo pan, then schedules itself again with
 * Invoke, giving endless ambient street horns.
 */
using UnityEngine;

public class SFXRandomizer : MonoBehaviour {

    [Header("Audio Sources")]
    public AudioSource Horns;

    [Header("Audio Clips")]
    public AudioClip[] HornClip;

    [Header("Values")]

    int waitTime;
    public int minTime;
    public int maxTime;

    public float minVolume;
    public float maxVolume;

    void Start(){
        // Drawn once, so every repeat uses the same delay; the integer Range excludes maxTime.
        waitTime = Random.Range(minTime,maxTime);
        PlayHorns();
    }

    void PlayHorns(){
        Horns.volume = Random.Range(minVolume,maxVolume);
        Horns.panStereo = Random.Range(-1.0f, 1.0f);
        Horns.clip = HornClip[Random.Range(0, HornClip.Length)];
        Horns.Play();
        Invoke("PlayHorns", waitTime);
    }


}
