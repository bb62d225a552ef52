/*
 * Creates three child AudioSources: one for background music, one for a single effect that can
 * fade out, and one for overlapping one-shot effects. Music runs from a per-frame Update loop.
 * While music is on, a stopped source gets either a queued track or a random one from a shuffle
 * bag. Its volume is recomputed every frame from the fade at the track's edges, plus any crossfade
 * that StartMusicFadeoutCurrent has queued. Awake must run before any other member is used,
 * because every method reads the sources it creates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Provides singleton access to specific instances of AudioSource
    /// </summary>
    internal class AudioService : MonoBehaviour, IAudioService 
    {
        /// <summary>
        /// Resources folder whose clips are all loaded in Awake and make up the pool for random
        /// music.
        /// </summary>
        private const string MusicAudioClipsPath = "Audio/Music";

        /// <summary>
        /// Seconds used both for the fade in and out at the edges of each track and for the
        /// crossfade to a queued track.
        /// </summary>
        private const float MusicTrackFadeInOutLength = 3f;
        private const float EffectFadeOutLength = 1f;

        private float _MusicVolume = .5f;
        private float _EffectsVolume = .5f;

        private readonly System.Random Random = new System.Random();

        private AudioSource MusicAudioSource;
        private AudioSource EffectsAudioSource;
        private AudioSource OneShotsAudioSource;

        /// <summary>
        /// SourceMusicClipArr is the full pool. RandomizedMusicClipArr holds the clips not yet
        /// played in the current round and is refilled from the pool when it empties.
        /// </summary>
        private AudioClip[] SourceMusicClipArr;
        private readonly List<AudioClip> RandomizedMusicClipArr = new List<AudioClip>();
        private bool IsPlayingMusic;

        /// <summary>
        /// FadeoutEffectOnMainChannel sets this together with the playback position at that moment.
        /// It is cleared when the fade ends or when a new main-channel effect starts.
        /// </summary>
        private bool IsFadingOutEffect;
        private float EffectFadeOutRequestClipPos = 0;

        /// <summary>
        /// Time.time when a crossfade was requested, and the track to switch to. A non-null
        /// NextTrack means a crossfade is in progress.
        /// </summary>
        private float MusicFadeoutRequestedAt = 0;
        private AudioClip NextTrack;

        public float MusicVolume
        {
            get => _MusicVolume;
            set
            {
                // Clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0. No source is touched here
                // because Update reapplies the music volume every frame.
                _MusicVolume = Math.Max(0, Math.Min(1, value));
            }
        }

        public float EffectsVolume
        {
            get => _EffectsVolume;

            set
            {
                _EffectsVolume = Math.Max(0, Math.Min(1, value));
                // The effects volume is pushed to both effect sources at once, because it is
                // recomputed per frame only while a fade is running.
                EffectsAudioSource.volume = _EffectsVolume;
                OneShotsAudioSource.volume = _EffectsVolume;
            }
        }

        private void Awake()
        {
            GameObject musicPlayerGO = new GameObject("Music Player");
            musicPlayerGO.transform.SetParent(this.transform);
            MusicAudioSource = musicPlayerGO.AddComponent<AudioSource>();

            SourceMusicClipArr = Resources.LoadAll<AudioClip>(MusicAudioClipsPath);

            GameObject effectsPlayerGO = new GameObject("Effects Player");
            effectsPlayerGO.transform.SetParent(this.transform);
            EffectsAudioSource = effectsPlayerGO.AddComponent<AudioSource>();

            GameObject oneShotsPlayerGO = new GameObject("One Shots Effects Player");
            oneShotsPlayerGO.transform.SetParent(this.transform);
            OneShotsAudioSource = oneShotsPlayerGO.AddComponent<AudioSource>();
        }

        private void Update()
        {
            if(IsPlayingMusic == true)
            {
                // The source stops either at the natural end of a track or because a finished
                // crossfade called Stop below. In both cases the next track is chosen here on the
                // following frame.
                if(MusicAudioSource.isPlaying == false)
                {
                    if(NextTrack == null)
                    {
                        MusicAudioSource.clip = GetNextMusicClipAtRandom();
                    }
                    else
                    {
                        // A queued track is taken out of the shuffle bag so it is not picked again
                        // at random in the same round.
                        RandomizedMusicClipArr.Remove(NextTrack);

                        MusicAudioSource.clip = NextTrack;
                        NextTrack = null;
                    }

                    MusicAudioSource.Play();
                }

                float musicVolume = GetMusicClipVolume();
                if (NextTrack != null)
                {
                    // Crossfade trace with music volume 0.5: 1.5 seconds after the request the cap
                    // is 0.5 * (1 - 1.5 / 3) = 0.25, and the lower of that and the edge-fade
                    // volume wins. At 3 seconds the track is stopped.
                    float fadeout = Time.time - MusicFadeoutRequestedAt;
                    if(fadeout >= MusicTrackFadeInOutLength)
                    {
                        MusicAudioSource.Stop();
                    }
                    else
                    {
                        musicVolume = Math.Min(musicVolume, _MusicVolume * (1 - fadeout / MusicTrackFadeInOutLength));
                    }
                }

                MusicAudioSource.volume = musicVolume;
            }

            if(IsFadingOutEffect == true && EffectsAudioSource.isPlaying == true && EffectsAudioSource.clip != null)
            {
                float length = EffectsAudioSource.clip.length;
                float time = EffectsAudioSource.time;
                // Playback seconds elapsed since the fade request are subtracted from 1. With
                // effects volume 0.5, 0.4 seconds in gives 0.6 * 0.5 / 1 = 0.3. After one second
                // the volume reaches 0 and the source stops.
                float fadeAmountFactor = 1.0f - (time - EffectFadeOutRequestClipPos);
                float newVolume = fadeAmountFactor * _EffectsVolume / EffectFadeOutLength;
                if (newVolume <= 0)
                {
                    EffectsAudioSource.Stop();
                    IsFadingOutEffect = false;
                }
                else
                {
                    EffectsAudioSource.volume = newVolume;
                }
            }
        }

        /// <summary>
        /// Turns music on. A named clip found in Resources plays at volume 0 so that Update's edge
        /// fade brings it in. A missing or null name leaves Update to pick a random track once the
        /// source is idle.
        /// </summary>
        public void StartMusicImmediately(string clipName = null)
        {
            IsPlayingMusic = true;

            if (clipName != null)
            {
                AudioClip musicClip = Resources.Load<AudioClip>(clipName);
                if (musicClip != null)
                {
                    if (MusicAudioSource.clip != musicClip)
                    {
                        MusicAudioSource.clip = musicClip;
                    }

                    if (MusicAudioSource.isPlaying == false)
                    {
                        MusicAudioSource.Play();
                    }

                    MusicAudioSource.volume = 0f;
                }
            }
        }

        public void StartMusicFadeoutCurrent(string clipName = null)
        {
            // While music is on, a named clip is only queued for Update's crossfade, and an
            // unknown or null name does nothing. While music is off, this behaves like
            // StartMusicImmediately.
            if(IsPlayingMusic == true)
            {
                if(clipName != null)
                {
                    AudioClip clip = Resources.Load<AudioClip>(clipName);
                    if(clip != null)
                    {
                        MusicFadeoutRequestedAt = Time.time;
                        NextTrack = clip;
                    }
                }
            }
            else
            {
                StartMusicImmediately(clipName);
            }
        }

        public void StopMusic()
        {
            // The flag is cleared so Update does not restart a track on the next frame.
            IsPlayingMusic = false;
            MusicAudioSource.Stop();
        }

        public void PlayEffectOnMainChannel(string clipName)
        {
            AudioClip clip = Resources.Load<AudioClip>(clipName);
            EffectsAudioSource.clip = clip;
            EffectsAudioSource.volume = _EffectsVolume;
            EffectsAudioSource.Play();

            // Starting a new main-channel effect cancels any fade still running on the previous
            // one; the volume was reset just above.
            IsFadingOutEffect = false;
        }

        public void FadeoutEffectOnMainChannel()
        {
            // Only a playing effect can fade. The current playback position is the starting point
            // for Update's one-second fade.
            if (EffectsAudioSource.isPlaying == true)
            {
                IsFadingOutEffect = true;
                EffectFadeOutRequestClipPos = EffectsAudioSource.time;
            }
        }

        public void PlayEffect(string clipName)
        {
            AudioClip clip = Resources.Load<AudioClip>(clipName);
            // PlayOneShot lets short effects overlap without interrupting each other or the main
            // effect channel.
            OneShotsAudioSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Gets the volume for the current track, fading in at its start and out at its end.
        /// </summary>
        private float GetMusicClipVolume()
        {
            // Trace with volume 0.5 on a 120-second clip: at 1.5 s the result is 0.5 * 1.5 / 3 =
            // 0.25. Between 3 s and 117 s it is 0.5. At 118.5 s it is 0.5 * 1.5 / 3 = 0.25 again.
            float clipLength = MusicAudioSource.clip.length;
            float clipPos = MusicAudioSource.time;

            float newVolume = _MusicVolume;
            if (clipPos <= MusicTrackFadeInOutLength)
            {
                newVolume *= clipPos / MusicTrackFadeInOutLength;
            }
            else if(clipPos >= clipLength - MusicTrackFadeInOutLength)
            {
                newVolume *= (clipLength - clipPos) / MusicTrackFadeInOutLength;
            }

            return newVolume;
        }

        private AudioClip GetNextMusicClipAtRandom()
        {
            AudioClip nextClip = null;

            // When every clip of the round has played, the bag is refilled. Each pick removes its
            // clip, so each clip plays once per round. With no clips loaded this returns null.
            if(RandomizedMusicClipArr.Count == 0)
            {
                for(int i = 0; i < SourceMusicClipArr.Length; i++)
                {
                    RandomizedMusicClipArr.Add(SourceMusicClipArr[i]);
                }
            }

            if(RandomizedMusicClipArr.Count > 0 )
            {
                int index = Random.Next(RandomizedMusicClipArr.Count);
                nextClip = RandomizedMusicClipArr[index];
                RandomizedMusicClipArr.RemoveAt(index);
            }

            return nextClip;
        }
    }
}
