/*
 * Plays XACT audio. The constructor loads the engine settings, the sound bank and two wave banks
 * from Content\Audio, and cues are then fetched from the sound bank by name. One music cue is kept
 * in bgm and replaced on each PlayMusic, while effect cues collect in sfx until Update drops the
 * stopped ones.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace TEA
{
    public class Sound
    {
        public AudioEngine audio_engine;
        public WaveBank bgmusic, soundfx;
        public SoundBank sound_bank;
        public Cue bgm;
        public List<Cue> sfx;

        public Sound()
        {
            audio_engine = new AudioEngine("Content\\Audio\\Music_Archive.xgs");
            sound_bank = new SoundBank(audio_engine, "Content\\Audio\\Sound.xsb");
            bgmusic = new WaveBank(audio_engine, "Content\\Audio\\BGM.xwb");
            soundfx = new WaveBank(audio_engine, "Content\\Audio\\SFX.xwb");
            sfx = new List<Cue>();
        }
        public void Update(GameTime gametime)
        {
            for (int s = 0; s < sfx.Count; s++)
            {
                if (sfx[s].IsStopped)
                    sfx.RemoveAt(s);
            }
        }
        public void Load(string first_song)
        {
        }
        public void PlayMusic(string song_name)
        {
            // Stopping first means at most one music cue plays through bgm.
            StopMusic();
            bgm = sound_bank.GetCue(song_name);
            bgm.Play();
        }
        public void StopMusic()
        {
            // Before any music has started, bgm is null and the exception is swallowed, so the
            // first PlayMusic still works.
            try
            {
                bgm.Stop(AudioStopOptions.Immediate);
                bgm = null;
                audio_engine.Update();
            }
            catch { }
        }
        public void PauseMusic()
        {
            // Before any music starts, or after StopMusic, there is nothing to pause.
            if (bgm != null)
                bgm.Pause();
        }
        public void PlaySfx(string cue_name)
        {
            // Each call gets a new cue, so the same effect can overlap itself.
            sfx.Add(sound_bank.GetCue(cue_name));
            sfx[sfx.Count - 1].Play();
        }
        public void StopSfx()
        {
        }
    }
}
