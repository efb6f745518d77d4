/*
 * Console entry point that takes the config path from the first argument or falls back to
 * Generator.DEFAULT_CONFIG_NAME. It loads that config, runs one generation pass, then waits for
 * input before exiting.
 */
using Microsoft.Win32;
using System;
using RazorEngine;
using RazorEngine.Templating;
namespace RazorSourceGenerator
{
    public class GeneratorConsole
    {
        public static void Main(string[] args)
        {
            string configFile = Generator.DEFAULT_CONFIG_NAME;
            if (args.Length > 0)
            {
                configFile = args[0];
            }
            var config = GeneratorUtils.LoadConfig(configFile);
            var generator = new Generator(configFile,config);
            generator.Run();
            Console.Read();
        }
    }
}
