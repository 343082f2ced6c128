/*
 * An example host that plays AutoCAD's part over the AutoCAD stand-in: it makes a drawing active, loads the
 * plug-in built beside it, calls the IExtensionApplication its assembly names, and runs the commands named on
 * its command line with their prompts answered from the arguments that follow each command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace BelviLix.Examples.PluginHost
{
    /// <summary>
    /// Loads the plug-in and runs its commands as AutoCAD does.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the commands of the arguments. Each command name is followed by the answers to its prompts:
        /// x,y or x,y,z is a point, a number is a distance, Enter and Esc end a prompt, other text is typed as it is.
        /// </summary>
        /// <param name="args">Commands and their answers.</param>
        public static void Main(string[] args)
        {
            Document document = new Document("Drawing1.dwg");
            Application.DocumentManager.MdiActiveDocument = document;
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelviLix.Plugins.AutoCAD.UI.dll"));
            Type entry = plugin.GetCustomAttribute<ExtensionApplicationAttribute>().Type;
            Run(document, "Initialize", () => ((IExtensionApplication)Activator.CreateInstance(entry)).Initialize());

            Dictionary<string, MethodInfo> commands = plugin.GetCustomAttributes<CommandClassAttribute>()
                .SelectMany(commandClass => commandClass.Type.GetMethods())
                .Where(method => method.IsDefined(typeof(CommandMethodAttribute)))
                .ToDictionary(method => method.GetCustomAttribute<CommandMethodAttribute>().GlobalName, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length;)
            {
                if (!commands.TryGetValue(args[i], out MethodInfo command))
                {
                    Console.WriteLine($"Unknown command: {args[i]}");
                    return;
                }

                string name = args[i++];
                document.Editor.Responses.Clear();
                for (; i < args.Length && !commands.ContainsKey(args[i]); i++)
                {
                    document.Editor.Responses.Enqueue(Response(args[i]));
                }

                Console.WriteLine($"Command: {name}");
                Run(document, name, () => command.Invoke(command.IsStatic ? null : Activator.CreateInstance(command.DeclaringType), null));
                if (document.Editor.Responses.Count > 0)
                {
                    Console.WriteLine($"{name} left {document.Editor.Responses.Count} answer(s) unasked");
                }
            }
        }

        /// <summary>
        /// Runs a step of the plug-in, then prints what it wrote to the command line, the alerts it showed and the
        /// exception that ended it.
        /// </summary>
        private static void Run(Document document, string name, Action step)
        {
            int messages = document.Editor.Messages.Count;
            int alerts = Autodesk.AutoCAD.ApplicationServices.Core.Application.Alerts.Count;
            Exception error = null;
            try
            {
                step();
            }
            catch (TargetInvocationException e)
            {
                error = e.InnerException;
            }
            catch (Exception e)
            {
                error = e;
            }

            document.Editor.Messages.Skip(messages).SelectMany(message => message.Split('\n')).Where(line => line.Length > 0).ToList().ForEach(Console.WriteLine);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Alerts.Skip(alerts).ToList().ForEach(alert => Console.WriteLine($"Alert: {alert}"));
            for (string ended = $"{name} ended with "; error != null; error = error.InnerException, ended = "  inner: ")
            {
                Console.WriteLine($"{ended}{error.GetType().FullName}: {error.Message}");
            }
        }

        /// <summary>
        /// Turns an argument into the answer of a prompt.
        /// </summary>
        private static object Response(string text)
        {
            if (string.Equals(text, "Enter", StringComparison.OrdinalIgnoreCase))
            {
                return PromptStatus.None;
            }

            if (string.Equals(text, "Esc", StringComparison.OrdinalIgnoreCase))
            {
                return PromptStatus.Cancel;
            }

            double[] values = text.Split(',').Select(part => double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN).ToArray();
            if (values.Any(double.IsNaN) || values.Length > 3)
            {
                return text;
            }

            return values.Length == 1 ? (object)values[0] : new Point3d(values[0], values[1], values.Length == 3 ? values[2] : 0);
        }
    }
}
