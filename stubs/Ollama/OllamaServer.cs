// Stand-in for an Ollama server, which can't be had here. It serves http://localhost:11434/ with
// HttpListener and computes each answer from the request: /api/tags lists the model names it was
// given, /api/generate quotes the prompt back as a model would, with no model behind it.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ValsaRa.Stubs
{
    public sealed class OllamaServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string[] models;

        // With no model names, it lists gemma3:1b, the model the client asks for.
        public OllamaServer(params string[] models)
        {
            this.models = models.Length > 0 ? models : new[] { "gemma3:1b" };
            listener.Prefixes.Add("http://localhost:11434/");
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            using (new OllamaServer(args))
            {
                Console.WriteLine("Ollama stand-in on http://localhost:11434/; press Enter to stop.");
                Console.ReadLine();
            }
        }

        public void Dispose() => listener.Close();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            JObject reply;
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/api/tags")
            {
                reply = new JObject { ["models"] = new JArray(models.Select(m => new JObject { ["name"] = m })) };
            }
            else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/generate")
            {
                JObject body;
                using (var reader = new System.IO.StreamReader(request.InputStream, Encoding.UTF8))
                    body = JObject.Parse(reader.ReadToEnd());
                var model = (string)body["model"];
                if (models.Contains(model))
                {
                    reply = new JObject { ["model"] = model, ["response"] = Generate((string)body["prompt"]), ["done"] = true };
                }
                else
                {
                    status = 404;
                    reply = new JObject { ["error"] = $"model '{model}' not found" };
                }
            }
            else
            {
                status = 404;
                reply = new JObject { ["error"] = "not found" };
            }

            var bytes = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // A prompt with a line "Partial word to complete: W" gets the distinct words of the prompt
        // that start with W and are longer, one to a line; any other prompt gets its last ```csharp
        // block, fences included.
        private static string Generate(string prompt)
        {
            var partial = Regex.Match(prompt, @"^Partial word to complete: (.*?)\r?$", RegexOptions.Multiline);
            if (partial.Success)
            {
                var word = partial.Groups[1].Value;
                return string.Join("\n", Regex.Matches(prompt, @"\w+").Cast<Match>().Select(m => m.Value)
                    .Where(w => w.StartsWith(word, StringComparison.Ordinal) && w.Length > word.Length).Distinct());
            }

            var start = prompt.LastIndexOf("```csharp", StringComparison.Ordinal);
            var end = start < 0 ? -1 : prompt.IndexOf("```", start + 9, StringComparison.Ordinal);
            return end < 0 ? "" : prompt.Substring(start, end + 3 - start);
        }
    }
}
