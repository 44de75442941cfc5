/*
 * Sends C# code prompts to a local model server over HTTP and turns its replies into single-line
 * completions, suggestion lists and explanations. While IsEnabled is false, each of the three
 * request methods returns null or an empty array. Otherwise it builds a prompt, posts a
 * non-streaming JSON request to the generate endpoint and reads the "response" field of the reply.
 * CheckAvailability only queries the model list and never sets IsEnabled, so the caller decides
 * when to switch requests on. All requests share one HttpClient, and every method catches its
 * exceptions and returns null, false or an empty array instead of throwing.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValsaRa
{
    public class AICodeCompletion
    {
        /// <summary>
        /// Shared by every request and released only through Dispose.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly string ollamaUrl = "http://localhost:11434";
        private readonly string modelName = "gemma3:1b";
        /// <summary>
        /// Starts false, so no request is sent until a caller sets IsEnabled.
        /// </summary>
        private bool isEnabled;

        public bool IsEnabled { get => isEnabled; set => isEnabled = value; }

        public AICodeCompletion()
        {
            httpClient = new HttpClient();
            // A reply slower than 10 seconds makes the awaited call throw, and each method's catch
            // turns that into its failure value.
            httpClient.Timeout = TimeSpan.FromSeconds(10);
        }

        // Check if Ollama is running and model is available
        public async Task<bool> CheckAvailability()
        {
            try
            {
                var response = await httpClient.GetAsync($"{ollamaUrl}/api/tags");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var json = JObject.Parse(content);
                    var models = json["models"];

                    if (models != null)
                    {
                        foreach (var model in models)
                        {
                            var name = model["name"]?.ToString();
                            // Any listed model whose name contains "gemma" counts
                            // (case-sensitive), so a tag other than modelName also yields true.
                            if (name?.Contains("gemma") == true)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch
            {
                // Covers a refused connection, a timeout and a body that is not valid JSON alike.
                return false;
            }
        }

        // Get AI completion for current code
        public async Task<string> GetCompletion(string code, string currentLine, int cursorPosition)
        {
            // Disabled returns the same null as a failed request, so callers cannot tell the two
            // apart.
            if (!isEnabled) return null;

            try
            {
                // Create context from surrounding code
                var prompt = BuildCompletionPrompt(code, currentLine, cursorPosition);

                // With stream false the whole answer arrives as one JSON object. num_predict caps
                // the reply at 100 tokens, and the stop strings end it at a blank line or at the
                // start of a comment.
                var requestData = new
                {
                    model = modelName,
                    prompt = prompt,
                    stream = false,
                    options = new
                    {
                        temperature = 0.3,
                        top_p = 0.9,
                        num_predict = 100,
                        stop = new[] { "\n\n", "//", "/*" }
                    }
                };

                var json = JsonConvert.SerializeObject(requestData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync($"{ollamaUrl}/api/generate", content);

                if (response.IsSuccessStatusCode)
                {
                    var responseJson = await response.Content.ReadAsStringAsync();
                    var result = JObject.Parse(responseJson);
                    // Null when the reply has no "response" field.
                    var completion = result["response"]?.ToString();

                    if (!string.IsNullOrEmpty(completion))
                    {
                        // Clean up the completion
                        completion = CleanCompletion(completion);
                        return completion;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"AI Completion Error: {ex.Message}");
                return null;
            }
        }

        // Get inline suggestions (like IntelliSense but AI-powered)
        public async Task<string[]> GetSuggestions(string code, string partialWord)
        {
            // A blank partialWord returns an empty array without contacting the server.
            if (!isEnabled || string.IsNullOrWhiteSpace(partialWord)) return Array.Empty<string>();

            try
            {
                // The whole code text is embedded, with no trimming around the word.
                var prompt = $@"Complete this C# code. Only provide the completion for '{partialWord}', nothing else:

{code}

Partial word to complete: {partialWord}
Completion:";

                var requestData = new
                {
                    model = modelName,
                    prompt = prompt,
                    stream = false,
                    options = new
                    {
                        temperature = 0.2,  // More deterministic for suggestions
                        num_predict = 50
                    }
                };

                var json = JsonConvert.SerializeObject(requestData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync($"{ollamaUrl}/api/generate", content);

                if (response.IsSuccessStatusCode)
                {
                    var responseJson = await response.Content.ReadAsStringAsync();
                    var result = JObject.Parse(responseJson);
                    // Trimming happens once on the whole reply, not on each piece after the split.
                    var completion = result["response"]?.ToString().Trim();

                    if (!string.IsNullOrEmpty(completion))
                    {
                        // The pieces are not trimmed, so "Count, Capacity" yields "Count" and "
                        // Capacity", and "Count;\nCapacity" yields "Count" and "Capacity" because
                        // empty pieces are dropped.
                        return completion.Split(new[] { '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }

                return Array.Empty<string>();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Example: for 500 characters of code and cursorPosition 450, all 450 characters before
        /// the cursor are sent but only the 50 after it, since the tail is capped at 200. A
        /// negative cursorPosition makes Substring throw, and GetCompletion's catch turns that into
        /// null.
        /// </summary>
        private string BuildCompletionPrompt(string code, string currentLine, int cursorPosition)
        {
            // Get context around cursor
            var beforeCursor = code.Substring(0, Math.Min(cursorPosition, code.Length));
            var afterCursor = cursorPosition < code.Length
                ? code.Substring(cursorPosition, Math.Min(200, code.Length - cursorPosition))
                : "";

            return $@"You are a C# code completion assistant. Complete the following C# code naturally.

Code before cursor:
```csharp
{beforeCursor}
```

Current line: {currentLine}

Code after cursor:
```csharp
{afterCursor}
```

Complete the code naturally (just the next few tokens):";
        }

        private string CleanCompletion(string completion)
        {
            // An empty or blank reply becomes "" rather than null.
            if (string.IsNullOrWhiteSpace(completion)) return "";

            // Remove markdown code blocks
            completion = completion.Replace("```csharp", "").Replace("```", "");

            // Get only the first line
            var lines = completion.Trim().Split('\n');
            if (lines.Length > 0)
            {
                completion = lines[0].Trim();
            }

            // Remove comments
            if (completion.Contains("//"))
            {
                // Cuts at the first "//" wherever it appears, so "Foo(); // call" becomes "Foo();"
                // and a line that is only a comment becomes "".
                completion = completion.Substring(0, completion.IndexOf("//")).Trim();
            }

            return completion;
        }

        // Explain selected code
        public async Task<string> ExplainCode(string selectedCode)
        {
            // Blank selections are rejected before any request is made.
            if (!isEnabled || string.IsNullOrWhiteSpace(selectedCode)) return null;

            try
            {
                var prompt = $@"Explain this C# code briefly and clearly:

```csharp
{selectedCode}
```

Explanation:";

                var requestData = new
                {
                    model = modelName,
                    prompt = prompt,
                    stream = false,
                    options = new
                    {
                        temperature = 0.5,
                        num_predict = 200
                    }
                };

                var json = JsonConvert.SerializeObject(requestData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync($"{ollamaUrl}/api/generate", content);

                if (response.IsSuccessStatusCode)
                {
                    var responseJson = await response.Content.ReadAsStringAsync();
                    var result = JObject.Parse(responseJson);
                    // Returned without CleanCompletion, so a multi-line explanation keeps all its
                    // lines; null if the field is missing.
                    return result["response"]?.ToString().Trim();
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public void Dispose()
        {
            // The instance sends nothing once the client is disposed.
            httpClient?.Dispose();
        }
    }
}
