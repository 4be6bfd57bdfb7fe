/*
 * Tests GameObjectPool and DefaultObjectPool, which hand back instances that were destroyed
 * through them instead of creating new ones, and SoundManager, which plays effects from pooled
 * sources and controls a single music source. Each test starts from a restarted harness with an
 * empty pool cache. The tests check timing in frames and seconds, what happens with objects the
 * pools never made, double destroys, and the effect and music enable flags.
 */
using UnityEngine;
using Xunit;

namespace Jalledex.Tests
{
    public class PoolAndSoundTests
    {
        public PoolAndSoundTests()
        {
            Harness.Restart();
            // The pool root lives in the scene that the restart cleared.
            GameObjectPool.Instance.ClearCache();
        }

        [Fact]
        public void GameObjectPoolReusesDestroyedInstances()
        {
            GameObject source = new GameObject("bullet");
            // The first request clones the source at the given position, because the pool is still
            // empty.
            GameObject first = GameObjectPool.Instantiate(source, new Vector3(1, 2, 3), Quaternion.identity);
            Assert.NotSame(source, first);
            Assert.Equal(2f, first.transform.position.y);

            // DestroyObject deactivates the instance and keeps it for reuse instead of destroying
            // it.
            GameObjectPool.DestroyObject(first);
            Assert.False(first.activeInHierarchy);
            GameObject second = GameObjectPool.Instantiate(source);
            Assert.Same(first, second);
            Assert.True(second.activeInHierarchy);
            Assert.Null(second.transform.parent);
            // The second request reused the pooled instance, active again and unparented. The pool
            // is now empty, so this third request makes a new clone.
            Assert.NotSame(first, GameObjectPool.Instantiate(source));
        }

        [Fact]
        public void DelayedDestroyPoolsAfterTheWait()
        {
            GameObject source = new GameObject("spark");
            GameObject spark = GameObjectPool.Instantiate(source);
            GameObjectPool.DestroyObject(spark, 0.5f);
            // Ten frames of 0.02 s add up to 0.2 s, short of the 0.5 s wait; thirty more bring the
            // total to 0.8 s, past it.
            StandIn.Frames(10, 0.02f);
            Assert.True(spark.activeInHierarchy);
            StandIn.Frames(30, 0.02f);
            Assert.False(spark.activeInHierarchy);
            Assert.Same(spark, GameObjectPool.Instantiate(source));
        }

        [Fact]
        public void DestroyingTwiceDestroysForRealAndUnknownObjectsAreDestroyed()
        {
            GameObject source = new GameObject("shell");
            GameObject shell = GameObjectPool.Instantiate(source);
            GameObjectPool.DestroyObject(shell);
            // Under the inactive pool root it is not pooled again but destroyed.
            GameObjectPool.DestroyImmediate(shell);
            Assert.True(shell == null);

            GameObject stranger = new GameObject("stranger");
            // An object that did not come from the pool is destroyed for real, and is gone by the
            // next frame.
            GameObjectPool.DestroyObject(stranger);
            StandIn.Frame();
            Assert.True(stranger == null);
        }

        [Fact]
        public void AddObjectToPoolHandsOutThatInstance()
        {
            GameObject source = new GameObject("tree");
            GameObject made = new GameObject("tree made elsewhere");
            // AddObjectToPool deactivates the given instance and files it under the source, so the
            // next Instantiate returns it.
            GameObjectPool.AddObjectToPool(source, made);
            Assert.False(made.activeInHierarchy);
            Assert.Same(made, GameObjectPool.Instantiate(source));
            Assert.True(made.activeInHierarchy);

            // Neither a null instance nor a null source throws; the loose object is not pooled and
            // stays active.
            GameObjectPool.AddObjectToPool(source, null);
            GameObject loose = new GameObject("loose");
            GameObjectPool.AddObjectToPool(null, loose);
            Assert.True(loose.activeInHierarchy);
        }

        [Fact]
        public void DefaultObjectPoolPoolsAnyObjectAndLeavesOthersAlive()
        {
            AudioClip clip = AudioClip.Create("clip", 100, 1, 100, false);
            // A clip of 100 samples at 100 Hz lasts one second; the pool works on any
            // UnityEngine.Object, not only GameObjects.
            Object copy = DefaultObjectPool.Instantiate(clip);
            Assert.NotSame(clip, copy);
            DefaultObjectPool.DestroyObject(copy);
            Assert.Same(copy, DefaultObjectPool.Instantiate(clip));
            DefaultObjectPool.DestroyObject(copy);
            // The second destroy of an already pooled copy logs an error, and afterwards
            // Instantiate returns a different object.
            DefaultObjectPool.DestroyObject(copy);
            Assert.True(Harness.Logged(LogType.Error, "May be destroy this object twice"));
            Assert.NotSame(copy, DefaultObjectPool.Instantiate(clip));

            // The pool never created the original clip, so destroying it through the pool leaves
            // it alive.
            DefaultObjectPool.DestroyObject(clip);
            Assert.True(clip != null);
        }

        [Fact]
        public void EffectPlaysAndReturnsToThePoolAfterItsClip()
        {
            SoundManager sound = SoundManager.Instance;
            // 50 samples at 100 Hz gives a 0.5 s clip, so playback ends within the frames run
            // below.
            AudioClip clip = AudioClip.Create("boom", 50, 1, 100, false);
            AudioSource effect = sound.PlayEffect(clip, false);
            Assert.True(effect.isPlaying);
            // The effect's object takes the clip's name.
            Assert.Equal("boom", effect.gameObject.name);

            StandIn.Frames(6);
            sound.PauseEffect(effect);
            Assert.False(effect.isPlaying);
            StandIn.Frames(60);       // paused past the clip's length: still the game's
            Assert.True(effect.gameObject.activeInHierarchy);
            sound.ResumeEffect(effect);
            Assert.True(effect.isPlaying);

            // After resuming, the clip plays to its end and the object is deactivated, back in the
            // pool; the next PlayEffect hands out the same source.
            Assert.True(Harness.RunUntil(() => !effect.gameObject.activeInHierarchy, 60));
            Assert.Same(effect, sound.PlayEffect(clip, true));
            sound.StopEffect(effect);
            Assert.False(effect.isPlaying);

            sound.IsEffectEnable = false;
            Assert.Null(sound.PlayEffect(clip, false));
            sound.IsEffectEnable = true;
            // PlayEffect returns null both while effects are disabled and when the clip is null.
            Assert.Null(sound.PlayEffect(null, false));
        }

        [Fact]
        public void MusicFollowsTheEnableFlagAndPauseMutes()
        {
            SoundManager sound = SoundManager.Instance;
            // AudioListener.volume is expected to return to this value after the music resumes.
            sound.MainVolume = 0.8f;
            // 1000 samples at 100 Hz is a 10 s clip, long enough to still be playing after these
            // frames.
            AudioClip clip = AudioClip.Create("theme", 1000, 1, 100, false);
            sound.PlayMusic(clip, true);
            Assert.True(sound.Music.isPlaying);
            Assert.Same(clip, sound.Music.clip);

            StandIn.Frames(6);
            sound.PauseMusic();
            Assert.False(sound.Music.isPlaying);
            // Pausing the music also mutes the listener.
            Assert.Equal(0f, AudioListener.volume);
            sound.ResumeMusic();
            Assert.True(sound.Music.isPlaying);
            // The resumed time is not zero, so playback continues from where it was paused instead
            // of restarting.
            Assert.NotEqual(0f, sound.Music.time);
            Assert.Equal(0.8f, AudioListener.volume);

            sound.IsMusicEnable = false;
            Assert.False(sound.Music.isPlaying);
            sound.PlayMusic(clip, true);
            Assert.False(sound.Music.isPlaying);
            sound.IsMusicEnable = true;
            // PlayMusic while music is disabled only sets the clip; enabling music starts it.
            Assert.True(sound.Music.isPlaying);
        }
    }
}
