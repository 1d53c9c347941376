using UnityEngine;

/// <summary>
/// Plays, loops, and stops an audio clip based on an Animator state.
/// Ensure the GameObject with the Animator also has an AudioSource component.
/// </summary>
public class PlaySoundOnState : StateMachineBehaviour
{
    public AudioClip soundToPlay;

    private AudioSource audioSource;

    // This method is called when entering the state.
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Find the AudioSource on the same GameObject as the Animator.
        audioSource = animator.gameObject.GetComponent<AudioSource>();

        // Check that we have an AudioSource and a sound to play.
        if (audioSource != null && soundToPlay != null)
        {
            // Set the clip on the AudioSource.
            audioSource.clip = soundToPlay;

            // Tell the AudioSource to loop the clip.
            audioSource.loop = true;

            // Start playback at a random time within the clip's duration.
            audioSource.time = Random.Range(0f, soundToPlay.length);

            // Play the sound.
            audioSource.Play();
        }
    }

    // This method is called when exiting the state.
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Again, find the AudioSource.
        if (audioSource != null)
        {
            // Stops whatever the source is playing, even if another script changed the clip after
            // this state started.
            audioSource.Stop();

            // It's good practice to turn off looping when we are done.
            audioSource.loop = false;
        }
    }
}
