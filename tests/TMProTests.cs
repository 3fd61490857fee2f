/*
 * Calls three static members directly with plain arguments and checks their results:
 * HighlightState.op_Inequality gives 0 for 0 and 1 for 7, TMP_Offset.get_zero returns false, and
 * TMP_Settings.get_version returns 1.4.
 */
using System.Collections.Generic;
using TMPro;
using Xunit;

namespace GameGraphics.Tests
{
    public class TMProTests
    {
        [Fact]
        public void HighlightStateInequalityTellsAStateThatDiffersFromTheDefault()
        {
            Assert.Equal(0u, HighlightState.op_Inequality(0));
            Assert.Equal(1u, HighlightState.op_Inequality(7));
        }

        [Fact]
        public void OffsetZeroIsFalseAndLeavesTheListAsItWas()
        {
            var characters = new List<char> { 'x' };
            var before = characters;
            Assert.False(TMP_Offset.get_zero("abc", ref characters));
            // Assert.Same shows the ref argument still points at the list passed in, and the next
            // line shows its contents are unchanged.
            Assert.Same(before, characters);
            Assert.Equal(new[] { 'x' }, characters);
        }

        [Fact]
        public void SettingsVersionIsOnePointFour()
        {
            Assert.Equal(1.4f, TMP_Settings.get_version(3, ','));
        }
    }
}
