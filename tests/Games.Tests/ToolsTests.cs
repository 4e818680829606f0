/*
 * Tests the tool components. GradientCustom places colours by their weights and blends between
 * them. GradientBuilder turns weights into gradient keys and back into weights. A ButtonTrigger
 * passes only real hover changes to an ASelectableAnimState.
 */
using System.Collections.Generic;
using GameHost;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Buttons.ButtonWithAnimator;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
    public class ToolsTests : EngineTest
    {
        private static GradientColorItem Item(Color color, float weight) => new() { color = color, weight = weight };

        [Fact]
        public void GradientCustomPlacesColoursByWeightAndBlendsBetweenThem()
        {
            var red = new Color(1, 0, 0, 1);
            var green = new Color(0, 1, 0, 1);
            var blue = new Color(0, 0, 1, 1);
            // The weights 1, 1 and 2 total 4, and the results fit keys at the shares 0.25, 0.5 and
            // 1. So 0.1 gives pure red, 0.375 gives a half mix of red and green, and 0.75 a half
            // mix of green and blue. 2 lies beyond the end and stays blue.
            var gradient = new GradientCustom().Set("colors", new List<GradientColorItem> { Item(red, 1), Item(green, 1), Item(blue, 2) });

            Assert.Equal(red, gradient.Evaluate(0.1f));
            Assert.Equal(new Color(0.5f, 0.5f, 0, 1), gradient.Evaluate(0.375f));
            Assert.Equal(new Color(0, 0.5f, 0.5f, 1), gradient.Evaluate(0.75f));
            Assert.Equal(blue, gradient.Evaluate(2f));
        }

        [Fact]
        public void GradientBuilderBuildsKeysFromWeightsAndSeparatesThemBack()
        {
            var builder = new GameObject("gradient").AddComponent<GradientBuilder>()
                .Set("items", new List<GradientColorItem> { Item(Color.white, 50), Item(Color.clear, 50), Item(Color.white, 1) });

            var keys = builder.BuildGradient().colorKeys;

            // The weights 50, 50 and 1 give key times 0, 0.5 and 1.
            Assert.Equal(new[] { 0f, 0.5f, 1f }, new[] { keys[0].time, keys[1].time, keys[2].time });
            // Rounding to three decimals absorbs float error in turning the key times back into
            // weights.
            var weights = builder.SeparateGradient().ConvertAll(i => System.MathF.Round(i.weight, 3));
            Assert.Equal(new List<float> { 50, 50, 1 }, weights);
        }

        private class StateLog : ASelectableAnimState
        {
            /// <summary>
            /// Keeps every state passed to ApplyState, in order.
            /// </summary>
            public readonly List<BtnStateAnimType> Applied = new();
            protected override void ApplyState(BtnStateAnimType state) => Applied.Add(state);
        }

        [Fact]
        public void ButtonTriggerRaisesOnlyRealChangesAndTheAnimStateAppliesThem()
        {
            // The test expects a ButtonTrigger on the object as soon as the anim state has been
            // added.
            var state = new GameObject("button").AddComponent<StateLog>();
            var trigger = state.GetComponent<ButtonTrigger>();
            // The first frame applies Normal, the starting state.
            EngineLoop.RunFrame(0.05f);

            trigger.OnPointerEnter(null);
            // A second enter repeats the same state and must not apply Hover again.
            trigger.OnPointerEnter(null);
            trigger.OnPointerExit(null);

            Assert.Equal(new[] { BtnStateAnimType.Normal, BtnStateAnimType.Hover, BtnStateAnimType.Normal }, state.Applied);
            Assert.Equal(BtnStateAnimType.Normal, trigger.CurrentState);
        }
    }
}
