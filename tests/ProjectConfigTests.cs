/*
 * Serializes a ProjectConfig with System.Text.Json and reads it back, checking that the JSON keys
 * are the property names exactly as written, engine_version included, in declaration order, and
 * that every value survives the round trip.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace ValsaRa.Tests
{
    public class ProjectConfigTests
    {
        [Fact]
        public void RoundTripsWithKeysSpeltAsTheProperties()
        {
            var config = new ProjectConfig
            {
                name = "Demo",
                type = "2D",
                template = "Platformer",
                created = new DateTime(2026, 12, 13, 10, 30, 0),
                engine_version = "1.0"
            };

            // Default serializer options keep property names unchanged, with no camel-casing.
            var json = JsonSerializer.Serialize(config);
            var keys = JsonDocument.Parse(json).RootElement.EnumerateObject();
            Assert.Equal(new[] { "name", "type", "template", "created", "engine_version" },
                keys.Select(p => p.Name));

            var back = JsonSerializer.Deserialize<ProjectConfig>(json);
            Assert.Equal((config.name, config.type, config.template, config.created, config.engine_version),
                (back.name, back.type, back.template, back.created, back.engine_version));
        }
    }
}
