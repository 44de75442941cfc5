/*
 * Plain data holder for a project's name, type, template, creation time and engine version.
 */
using System;
using System.Text.Json;
using System.IO.Compression;

namespace ValsaRa
{
    public class ProjectConfig
    {
        public string name { get; set; }
        public string type { get; set; }
        public string template { get; set; }
        public DateTime created { get; set; }
        public string engine_version { get; set; }
    }
}
