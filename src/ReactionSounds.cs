/*
 * Plays reaction audio chosen by ReactionAnimationId, where animationIds, audioClips and oneShots
 * are parallel arrays that share indexes. PreloadAudioData picks a one-shot clip and starts
 * loading its data. PlayCurrentlyLoadedClip then waits in a coroutine until the data is loaded,
 * raises OnSoundLoaded, plays the clip and clears it. OnSoundLoaded is also raised when no clip is
 * set or loading fails. PlaySound plays a sub-sound straight from an "id:index" string, with no
 * preloading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class ReactionSounds : MonoBehaviour {
    [System.Serializable]
    public class AudioList {
        public AudioClip[] audio;
    }

    public ReactionAnimationId[] animationIds;
    public AudioList[] audioClips;
    public AudioClip[] oneShots;

    /// <summary>
    /// Starts as an empty delegate so it can be invoked without a null check.
    /// </summary>
    public System.EventHandler OnSoundLoaded = delegate { };

    private AudioSource audioSource;
    private AudioClip currentlyLoadedClip;

    public void Awake() {
        audioSource = GetComponent<AudioSource>();
    }

    public void PreloadAudioData(int id) {
        if (System.Enum.IsDefined(typeof (ReactionAnimationId), id)) {
            var animationId = (ReactionAnimationId) id;
            var idx = System.Array.IndexOf(animationIds, animationId);
            // Ids missing from animationIds leave any previously chosen clip in place.
            if (idx < 0) return;

            // oneShots must be at least as long as animationIds, because it is indexed by the same
            // position.
            currentlyLoadedClip = oneShots[idx];
            if (currentlyLoadedClip != null) {
                currentlyLoadedClip.LoadAudioData();
            }
        }
    }

    public void PlayCurrentlyLoadedClip() {
        if (currentlyLoadedClip == null) {
            OnSoundLoaded(this, new System.EventArgs());
            return;
        }

        StartCoroutine(PlayClipAfterLoaded());
    }

    private IEnumerator PlayClipAfterLoaded() {
        // Polls once per frame by yielding null.
        while (currentlyLoadedClip.loadState != AudioDataLoadState.Loaded) {
            if (currentlyLoadedClip.loadState == AudioDataLoadState.Failed) {
                OnSoundLoaded(this, new System.EventArgs());
                currentlyLoadedClip = null;
                yield break;
            }

            yield return null;
        }

        OnSoundLoaded(this, new System.EventArgs());
        audioSource.PlayOneShot(currentlyLoadedClip);
        currentlyLoadedClip = null;
    }

    public void PlaySound(string identifier) {
        // For "A:B", A is the enum's integer value and B indexes that id's audio list; other
        // shapes are ignored.
        var components = identifier.Split(':');
        if (components.Length != 2) return;

        int id;
        int subSoundId;

        if (int.TryParse(components[0], out id) && int.TryParse(components[1], out subSoundId)) {
            ReactionAnimationId parsedId;
            if (System.Enum.IsDefined(typeof (ReactionAnimationId), id)) {
                parsedId = (ReactionAnimationId) id;
            }
            else {
                return;
            }

            var idx = System.Array.IndexOf(animationIds, parsedId);
            if (idx < 0) return;
            var sounds = audioClips[idx];
            // Negative or out-of-range sub-sound indexes play nothing.
            if (subSoundId >= 0 && sounds.audio.Length > subSoundId) {
                var toPlay = sounds.audio[subSoundId];
                audioSource.PlayOneShot(toPlay);
            }
        }
    }

    public void UnloadCurrentClip() {
        if (currentlyLoadedClip != null) {
            // Keeps the reference, so currentlyLoadedClip still points at this clip.
            currentlyLoadedClip.UnloadAudioData();
        }
    }
}
