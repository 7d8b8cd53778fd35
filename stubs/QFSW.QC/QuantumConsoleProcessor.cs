// Stand-in for Quantum Console's command processor (working). On first use (and again when more assemblies are
// loaded) it finds every [Command] method of the loaded game assemblies. A line is the command name, then its
// arguments separated by spaces ("double quotes" keep spaces inside one argument); the arguments are converted
// to the parameter types (optional ones may be left out) and the command is invoked: once when static, else on
// the first live object of its type, or on every one for MonoTargetType.All. What it returns is printed with
// Debug.Log; an unknown command, a wrong argument count or an argument that does not convert is reported with
// Debug.LogError, and an exception thrown by the command is logged. The host and the tests call InvokeCommand;
// GetSuggestions asks the suggestors for the argument being typed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace QFSW.QC
{
    internal static class QuantumConsoleProcessor
    {
        private static readonly string[] s_skippedAssemblyPrefixes = { "System", "Microsoft", "mscorlib", "netstandard", "xunit", "testhost", "NuGet" };

        private static List<CommandData> s_commands;
        private static List<IQcSuggestor> s_suggestors;
        private static int s_scannedAssemblyCount = -1;

        /// <summary>
        /// Runs one typed line; returns whether the command ran without error.
        /// </summary>
        internal static bool InvokeCommand(string line)
        {
            // Here a failure is logged with Debug.LogError and reported as false. Quantum
            // Console's InvokeCommand instead returns the command's result and throws on a bad
            // line, leaving the reporting to the caller.
            List<string> tokens = Tokenize(line, out _);
            if (tokens.Count == 0)
            {
                return false;
            }

            string name = tokens[0];
            List<string> arguments = tokens.Skip(1).ToList();
            List<CommandData> named = FindCommands(name);
            if (named.Count == 0)
            {
                Debug.LogError($"No command found with the name '{name}'.");
                return false;
            }

            List<CommandData> fitting = named.Where(c => arguments.Count >= c.RequiredCount && arguments.Count <= c.Parameters.Length).ToList();
            if (fitting.Count == 0)
            {
                string counts = string.Join(" or ", named.Select(c => c.RequiredCount == c.Parameters.Length ? $"{c.RequiredCount}" : $"{c.RequiredCount} to {c.Parameters.Length}").Distinct());
                Debug.LogError($"The command '{name}' takes {counts} argument(s), not {arguments.Count}.");
                return false;
            }

            string firstError = null;
            foreach (CommandData command in fitting)
            {
                if (TryConvertArguments(command, arguments, out object[] values, out string error))
                {
                    return Invoke(command, values);
                }

                firstError ??= error;
            }

            Debug.LogError(firstError);
            return false;
        }

        /// <summary>
        /// Completions for the end of a partly typed line: command names while the name is typed, then what the
        /// suggestors offer for the parameter being typed (filtered by what is typed of it).
        /// </summary>
        internal static IReadOnlyList<string> GetSuggestions(string line)
        {
            List<string> tokens = Tokenize(line, out bool endsWithSpace);
            if (tokens.Count == 0 || (tokens.Count == 1 && !endsWithSpace))
            {
                string namePrompt = tokens.Count == 0 ? "" : tokens[0];
                return Commands().Select(c => c.Name).Where(n => n.StartsWith(namePrompt, StringComparison.OrdinalIgnoreCase))
                    .Distinct().OrderBy(n => n, StringComparer.Ordinal).ToList();
            }

            int argumentIndex = endsWithSpace ? tokens.Count - 1 : tokens.Count - 2;
            string prompt = endsWithSpace ? "" : tokens[tokens.Count - 1];
            var suggestions = new List<string>();
            foreach (CommandData command in FindCommands(tokens[0]).Where(c => argumentIndex < c.Parameters.Length))
            {
                IQcSuggestorTag[] tags = command.Parameters[argumentIndex].GetCustomAttributes<SuggestorTagAttribute>(true)
                    .SelectMany(attribute => attribute.GetSuggestorTags()).ToArray();
                var context = new SuggestionContext(tags);
                foreach (IQcSuggestor suggestor in Suggestors())
                {
                    try
                    {
                        suggestions.AddRange(suggestor.GetSuggestions(context, new SuggestorOptions()).Select(s => s.FullSignature)
                            .Where(s => s.TrimStart('"').StartsWith(prompt, StringComparison.OrdinalIgnoreCase)));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            return suggestions.Distinct().ToList();
        }

        private static bool Invoke(CommandData command, object[] values)
        {
            MethodInfo method = command.Method;
            var targets = new List<object>();
            if (method.IsStatic)
            {
                targets.Add(null);
            }
            else if (!typeof(Object).IsAssignableFrom(method.DeclaringType))
            {
                Debug.LogError($"The command '{command.Name}' is not static and {method.DeclaringType.Name} is no Unity object, so it has nothing to run on.");
                return false;
            }
            else
            {
                targets.AddRange(command.MonoTarget == MonoTargetType.All
                    ? FindAll(method.DeclaringType)
                    : FindAll(method.DeclaringType).Take(1));
                if (targets.Count == 0)
                {
                    Debug.LogError($"No live object of type {method.DeclaringType.Name} was found to run '{command.Name}' on.");
                    return false;
                }
            }

            foreach (object target in targets)
            {
                object result;
                try
                {
                    result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }

                if (method.ReturnType != typeof(void))
                {
                    // The result goes to the Unity log in a plain comma-joined form. Quantum
                    // Console writes results to its own window through its serializers.
                    Debug.Log(Format(result));
                }
            }

            return true;
        }

        private static IEnumerable<object> FindAll(Type type)
        {
            MethodInfo find = typeof(Object).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == nameof(Object.FindObjectsByType) && m.IsGenericMethodDefinition && m.GetParameters().Length == 0);
            return ((IEnumerable)find.MakeGenericMethod(type).Invoke(null, null)).Cast<object>();
        }

        private static string Format(object result)
        {
            if (result == null)
            {
                return "null";
            }

            if (result is string text)
            {
                return text;
            }

            if (result is IEnumerable items)
            {
                var builder = new StringBuilder();
                foreach (object item in items)
                {
                    builder.Append(builder.Length == 0 ? "" : ", ").Append(Format(item));
                }

                return builder.ToString();
            }

            return Convert.ToString(result, CultureInfo.InvariantCulture);
        }

        private static bool TryConvertArguments(CommandData command, List<string> arguments, out object[] values, out string error)
        {
            ParameterInfo[] parameters = command.Parameters;
            values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i >= arguments.Count)
                {
                    values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : Type.Missing;
                    continue;
                }

                if (!TryConvert(arguments[i], parameters[i].ParameterType, out values[i]))
                {
                    error = $"Could not parse '{arguments[i]}' as {parameters[i].ParameterType.Name} for the parameter '{parameters[i].Name}' of '{command.Name}'.";
                    return false;
                }
            }

            error = null;
            return true;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            // Only strings, bool, enums, char, primitives, decimal, a static Parse(string) and
            // conversion operators are handled here. Quantum Console's parsers also cover
            // collections, tuples and GameObjects named in the argument.
            value = null;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (text == "null")
                {
                    return true;
                }

                type = underlying;
            }

            try
            {
                if (type == typeof(string) || type == typeof(object))
                {
                    value = text;
                    return true;
                }

                if (type == typeof(bool))
                {
                    switch (text.ToLowerInvariant())
                    {
                        case "true":
                        case "1":
                        case "on":
                        case "yes":
                            value = true;
                            return true;
                        case "false":
                        case "0":
                        case "off":
                        case "no":
                            value = false;
                            return true;
                        default:
                            return false;
                    }
                }

                if (type.IsEnum)
                {
                    if (Enum.TryParse(type, text, true, out object parsed) && (Enum.IsDefined(type, parsed) || long.TryParse(text, out _)))
                    {
                        value = parsed;
                        return true;
                    }

                    return false;
                }

                if (type == typeof(char))
                {
                    if (text.Length != 1)
                    {
                        return false;
                    }

                    value = text[0];
                    return true;
                }

                if (type.IsPrimitive || type == typeof(decimal))
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    return true;
                }

                // Other types: a static Parse(string), or a conversion from a string or an integer.
                MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (parse != null && type.IsAssignableFrom(parse.ReturnType))
                {
                    value = parse.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { text }, CultureInfo.InvariantCulture);
                    return true;
                }

                foreach (MethodInfo conversion in type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                             .Where(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == type))
                {
                    Type source = conversion.GetParameters()[0].ParameterType;
                    if (source == typeof(string) || (source.IsPrimitive && source != typeof(bool) && source != typeof(char)))
                    {
                        object argument = source == typeof(string) ? text : Convert.ChangeType(text, source, CultureInfo.InvariantCulture);
                        value = conversion.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new[] { argument }, CultureInfo.InvariantCulture);
                        return true;
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is ArgumentException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Splits a line at spaces; a double-quoted part is one token, spaces and all, without its quotes.
        /// </summary>
        private static List<string> Tokenize(string line, out bool endsWithSpace)
        {
            // Only double quotes group text here. Quantum Console also keeps bracketed or
            // parenthesised parts such as [1, 2] or (3, 4) together as one argument.
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;
            bool hasToken = false;
            foreach (char c in line ?? "")
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasToken = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasToken)
                    {
                        tokens.Add(current.ToString());
                        current.Clear();
                        hasToken = false;
                    }
                }
                else
                {
                    current.Append(c);
                    hasToken = true;
                }
            }

            endsWithSpace = !hasToken && tokens.Count > 0;
            if (hasToken)
            {
                tokens.Add(current.ToString());
            }

            return tokens;
        }

        private static List<CommandData> FindCommands(string name)
        {
            List<CommandData> exact = Commands().Where(c => c.Name == name).ToList();
            return exact.Count > 0 ? exact : Commands().Where(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static List<CommandData> Commands()
        {
            Scan();
            return s_commands;
        }

        private static List<IQcSuggestor> Suggestors()
        {
            Scan();
            return s_suggestors;
        }

        private static void Scan()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_commands != null && assemblies.Length == s_scannedAssemblyCount)
            {
                return;
            }

            s_scannedAssemblyCount = assemblies.Length;
            s_commands = new List<CommandData>();
            s_suggestors = new List<IQcSuggestor>();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (Assembly assembly in assemblies.Where(IsScanned))
            {
                foreach (Type type in LoadableTypes(assembly).Where(t => !t.ContainsGenericParameters))
                {
                    if (typeof(IQcSuggestor).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        s_suggestors.Add((IQcSuggestor)Activator.CreateInstance(type));
                    }

                    foreach (MethodInfo method in type.GetMethods(flags).Where(m => !m.IsGenericMethodDefinition))
                    {
                        foreach (CommandAttribute attribute in method.GetCustomAttributes<CommandAttribute>(false))
                        {
                            s_commands.Add(new CommandData(string.IsNullOrEmpty(attribute.Alias) ? method.Name : attribute.Alias, method, attribute.MonoTarget));
                        }
                    }
                }
            }

            // Fewer parameters first, so a shorter overload is tried before a longer one.
            s_commands = s_commands.OrderBy(c => c.Parameters.Length).ToList();
        }

        private static bool IsScanned(Assembly assembly)
        {
            string name = assembly.GetName().Name ?? "";
            return !assembly.IsDynamic && !s_skippedAssemblyPrefixes.Any(prefix => name.StartsWith(prefix, StringComparison.Ordinal));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private sealed class CommandData
        {
            public CommandData(string name, MethodInfo method, MonoTargetType monoTarget)
            {
                Name = name;
                Method = method;
                MonoTarget = monoTarget;
                Parameters = method.GetParameters();
                RequiredCount = Parameters.Count(p => !p.IsOptional);
            }

            public string Name { get; }

            public MethodInfo Method { get; }

            public MonoTargetType MonoTarget { get; }

            public ParameterInfo[] Parameters { get; }

            public int RequiredCount { get; }
        }
    }
}
