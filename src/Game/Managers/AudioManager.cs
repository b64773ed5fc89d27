/*
 * Plays clips found by name in two inspector lists, through the given source or a default one.
 * Each play is recorded as a source-and-clip entry so it can later be stopped by clip name. Music
 * keeps a looping entry and is skipped when the same name is already recorded, while effects may
 * loop or not. Both are gated by the sound and music switches in LocalData.
 */
using System.Collections.Generic;
using Game.User;
using Garmerel.Utils;
using UnityEngine;

namespace Game.Managers
{
   public class AudioManager : Singleton<AudioManager>
   {
      [Header("Non destroyable sources")]
      public AudioSource mainMusicSource;
      public AudioSource sfxSource;
      public AudioSource sfxBoostSource;

      [Header("Resources")]
      [SerializeField]
      private List<AudioClip> _sfxClips;
      [SerializeField]
      private List<AudioClip> _musicClips;
      private readonly List<AudioData> _musicPlaying = new List<AudioData>();
      private readonly List<AudioData> _sfxPlaying = new List<AudioData>();

      public void PlayMusic(string audioId, AudioSource audioSource = null, float volume = 0.8f)
      {
         if (!LocalData.Instance.MusicEnable)
            return;

         // If the name is already in the music list, the method returns at once, so the track does
         // not restart from the beginning.
         if (IsMusicPlaying(audioId))
            return;

         if (_musicPlaying.Count > 0)
         {
            for (int i = 0; i < _musicPlaying.Count; i++)
            {
               _musicPlaying[i].source.Stop();
               _musicPlaying.RemoveAt(i);
            }
         }

         // A missing name logs a warning and yields null, and the source then plays nothing; the
         // entry is kept with a null clip, which no name matches.
         var clip = FindClip(audioId, this._musicClips);
         var data = new AudioData();
         data.clip = clip;

         if (audioSource == null)
            audioSource = mainMusicSource;

         data.source = audioSource;
         data.source.clip = data.clip;
         data.source.volume = volume;
         // Music always loops, whatever the clip.
         data.source.loop = true;
         data.source.Play();

         this._musicPlaying.Add(data);
      }

      public bool StopMusic(string audioId)
      {
         var isStopped = false;

         for (var i = 0; i < this._musicPlaying.Count; i++)
         {
            if (_musicPlaying[i].source != null)
            {
               if (_musicPlaying[i].clip != null && _musicPlaying[i].clip.name == audioId)
               {
                  _musicPlaying[i].source.Stop();
                  _musicPlaying.RemoveAt(i);
                  isStopped = true;
               }
            }
         }

         return isStopped;
      }

      public void PlaySfx(string audioId, bool isLooping = false, AudioSource audioSource = null, float volume = 0.75f)
      {
         if (!LocalData.Instance.SoundEnable)
            return;

         // Recorded entries on the shared sfxSource are removed from the list without stopping the
         // source. Entries on other sources, such as sfxBoostSource, stay until StopSfx.
         if (_sfxPlaying.Count > 0)
         {
            for (int i = 0; i < _sfxPlaying.Count; i++)
            {
               if (_sfxPlaying[i].source == sfxSource)
               {
                  _sfxPlaying.RemoveAt(i);
               }
            }
         }

         var clip = FindClip(audioId, this._sfxClips);
         var data = new AudioData();
         data.clip = clip;

         if (audioSource == null)
            audioSource = sfxSource;

         data.source = audioSource;
         data.source.clip = data.clip;
         data.source.volume = volume;
         data.source.loop = isLooping;
         data.source.Play();

         this._sfxPlaying.Add(data);
      }

      public bool StopSfx(string audioId)
      {
         var isStopped = false;

         // Every entry whose clip has this name is stopped, so a sound started several times ends
         // in one call. The result is true if any entry matched.
         for (var i = 0; i < this._sfxPlaying.Count; i++)
         {
            if (_sfxPlaying[i].source != null)
            {
               if (_sfxPlaying[i].clip != null && _sfxPlaying[i].clip.name == audioId)
               {
                  _sfxPlaying[i].source.Stop();
                  // The index steps back so the entry moved into this place is checked too.
                  _sfxPlaying.RemoveAt(i--);
                  isStopped = true;
               }
            }
         }

         return isStopped;
      }

      private AudioClip FindClip(string audioId, List<AudioClip> clips)
      {
         // The first clip with a matching name wins, so a duplicate name later in the list is
         // never used.
         for (int i = 0; i < clips.Count; i++)
         {
            if (clips[i].name == audioId)
            {
               return clips[i];
            }
         }
         Debug.LogWarningFormat("Clip {0} not found ", audioId);
         return null;
      }

      /// <summary>
      /// This checks the recorded list, not whether the source is actually playing.
      /// </summary>
      private bool IsMusicPlaying(string audioId)
      {
         for (int i = 0; i < _musicPlaying.Count; i++)
         {
            if (_musicPlaying[i].clip != null && _musicPlaying[i].clip.name == audioId)
            {
               return true;
            }
         };
         return false;
      }

      /// <summary>
      /// Pairs a clip with the source it was played on, so stopping by name knows which source to
      /// stop.
      /// </summary>
      struct AudioData
      {
         public AudioSource source;
         public AudioClip clip;
      }
   }
}
