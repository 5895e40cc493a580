/*
 * Checks two world components. The first is the looping ambience on ChiikawaWorldLife, which M
 * mutes and unmutes. The second is ChiikawaPaperCharacter, a cut-out with two children: a portrait
 * sprite and a ground shadow. The paper test clamps indices through SetCharacter and feeds
 * SetMotion each frame for half a second of moving and then of resting. It checks shadow alpha and
 * sprite lift, then that the cut-out faces the flattened camera view.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ChiikawaAdventure.Tests
{
    /// <summary>The meadow ambience and its mute key, and the paper cut-out friend component.</summary>
    public class WorldLifeTests : GameTest
    {
        [Fact]
        public void MKeyMutesAndUnmutesTheAmbience()
        {
            Begin();
            AudioSource ambience = Object.FindFirstObjectByType<ChiikawaWorldLife>().GetComponent<AudioSource>();
            Assert.True(ambience.isPlaying);
            Assert.True(ambience.loop);
            Assert.False(ambience.mute);

            HostDriver.Press(Key.M);
            Assert.True(ambience.mute);
            HostDriver.Press(Key.M);
            Assert.False(ambience.mute);
            // Muting leaves the source playing, so unmuting resumes the ambience without a replay.
            Assert.True(ambience.isPlaying);
        }

        [Fact]
        public void PaperCharacterShowsTheFriendsPortraitAndFollowsItsMotion()
        {
            Boot();
            var paper = new GameObject("Paper friend").AddComponent<ChiikawaPaperCharacter>();
            // Looks a child up by name; transform.Find returns null for a missing child, and the
            // call then throws.
            SpriteRenderer Part(string name) => paper.transform.Find(name).GetComponent<SpriteRenderer>();
            // A new component shows friend 0's portrait before any SetCharacter.
            Assert.NotNull(ChiikawaRoster.Portrait(0));
            Assert.Same(ChiikawaRoster.Portrait(0), Part("Hand-drawn friend").sprite);
            Assert.NotNull(Part("Soft ground shadow").sprite);

            paper.SetCharacter(12);
            // An index of 12 is clamped to 7, and -3 to 0 below.
            Assert.Equal(7, paper.CharacterIndex);
            SpriteRenderer art = Part("Hand-drawn friend");
            Assert.Same(ChiikawaRoster.Portrait(7), art.sprite);
            Assert.NotSame(ChiikawaRoster.Portrait(0), art.sprite);
            paper.SetCharacter(-3);
            Assert.Equal(0, paper.CharacterIndex);
            Assert.Same(ChiikawaRoster.Portrait(0), art.sprite);
            // Changing friends reuses the two children rather than adding more.
            Assert.Equal(2, paper.transform.childCount);
            // The portrait is scaled to the friend's height in the world (2.05 for 치이카와).
            Assert.InRange(art.sprite.bounds.size.y * art.transform.localScale.y, 1.95f, 2.15f);

            // Ten frames of 0.05 seconds at motion 8 with false: the shadow's alpha halves and the
            // sprite rises 0.035 above its base.
            for (int i = 0; i < 10; i++) { paper.SetMotion(8f, false); HostDriver.Frame(0.05f); }
            SpriteRenderer shadow = Part("Soft ground shadow");
            Assert.Equal(0.5f, shadow.color.a);
            Assert.Equal(0.035f, art.transform.localPosition.y, 3);
            // The shadow is the sprite's sibling, so it stays on the ground under the lifted sprite.
            Assert.Equal(0.022f, shadow.transform.localPosition.y, 3);

            for (int i = 0; i < 10; i++) { paper.SetMotion(0f, true); HostDriver.Frame(0.05f); }
            // At motion 0 with true, the shadow returns to full alpha and the sprite settles
            // within 0.065 of its base.
            Assert.Equal(1f, shadow.color.a);
            Assert.InRange(art.transform.localPosition.y, 0f, 0.065f);

            // The cut-out turns to face the camera's view across the ground.
            Vector3 view = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up).normalized;
            // A dot above 0.99 keeps the facing within about 8 degrees of the camera's flattened
            // forward.
            Assert.True(Vector3.Dot(paper.transform.forward, view) > 0.99f);
        }
    }
}
