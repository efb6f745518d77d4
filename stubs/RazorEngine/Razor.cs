// Stand-in for the RazorEngine package, which is not served here. It offers only the member
// that the generator calls, Razor.Parse(template, model), and hands the work on to RazorLight.
using System.Collections.Generic;
using RazorLight;

namespace RazorEngine
{
    public static class Razor
    {
        /// <summary>
        /// Compiles the template text (once per distinct text) and renders it with the model.
        /// </summary>
        public static string Parse(string template, object model)
        {
            return Templating.EngineHolder.Render(template, model);
        }
    }
}

namespace RazorEngine.Templating
{
    internal static class EngineHolder
    {
        private static readonly RazorLightEngine _engine = new RazorLightEngineBuilder()
            .UseNoProject()
            .SetOperatingAssembly(typeof(EngineHolder).Assembly)
            .UseMemoryCachingProvider()
            .DisableEncoding()
            .Build();

        /// <summary>
        /// Key: template text, Value: the key its compiled form is cached under.
        /// </summary>
        private static readonly Dictionary<string, string> _keys = new Dictionary<string, string>();

        public static string Render(string template, object model)
        {
            string key;
            lock (_keys)
            {
                if (!_keys.TryGetValue(template, out key))
                {
                    key = "template" + _keys.Count;
                    _keys[template] = key;
                }
            }
            return _engine.CompileRenderStringAsync(key, template, model).GetAwaiter().GetResult();
        }
    }
}
