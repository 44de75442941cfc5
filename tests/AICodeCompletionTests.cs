/*
 * Tests AICodeCompletion against the local OllamaServer, whose replies are computed from each
 * request: availability follows the listed model names, and completions, suggestions and
 * explanations are checked against what the server derives from the prompt.
 */
using System;
using System.Threading.Tasks;
using ValsaRa.Stubs;
using Xunit;

namespace ValsaRa.Tests
{
    // Each test starts the Ollama stand-in on localhost:11434 itself, so they run one at a time.
    [Collection("Ollama")]
    public class AICodeCompletionTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test starts with its own
        /// enabled client.
        /// </summary>
        private readonly AICodeCompletion ai = new AICodeCompletion { IsEnabled = true };

        [Fact]
        public async Task AvailableOnlyWithAGemmaModelListed()
        {
            using (new OllamaServer())
                Assert.True(await ai.CheckAvailability());

            using (new OllamaServer("llama3:8b"))
            {
                Assert.False(await ai.CheckAvailability());
                Assert.Null(await ai.GetCompletion("x", "x", 0));
            }

            // The server is disposed by now, so nothing answers on the port and availability is
            // false.
            Assert.False(await ai.CheckAvailability());
        }

        [Fact]
        public async Task CompletionIsTheNextLineWithoutFencesOrComment()
        {
            var code = "void Update()\n{\n    player.Jump(); // jump on input\n}\n";
            // The server replies with the prompt's last csharp block, so the expected result is
            // one line of it, with the indentation and the trailing comment removed.
            using (new OllamaServer())
                Assert.Equal("player.Jump();", await ai.GetCompletion(code, "{", code.IndexOf("    player")));
        }

        [Fact]
        public async Task SuggestionsAreTheCodesWordsStartingWithThePartialWord()
        {
            // Only words that start with "play" and are longer are kept, so "play" itself is
            // dropped and the repeated "player" appears once.
            using (new OllamaServer())
                Assert.Equal(new[] { "player", "playerSpeed" },
                    await ai.GetSuggestions("player.Move(playerSpeed); play(); player.Stop();", "play"));
        }

        [Fact]
        public async Task ExplanationIsTheReply()
        {
            using (new OllamaServer())
                Assert.Equal("```csharp\nint lives = 3;\n```", await ai.ExplainCode("int lives = 3;"));
        }

        [Fact]
        public async Task BlankInputOrDisabledGivesNoResult()
        {
            using (new OllamaServer())
            {
                Assert.Empty(await ai.GetSuggestions("player.Jump();", " "));
                Assert.Null(await ai.ExplainCode(" "));
                ai.IsEnabled = false;
                Assert.Null(await ai.GetCompletion("player.Jump();", "player", 0));
            }
        }
    }
}
