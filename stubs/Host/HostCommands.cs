// Stands in for the phone's platform layer: the user's hands. Typed commands act on the current
// screen's view model through reflection, as its view's bindings would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixvabex.Mobile.Core.Services;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace Ixvabex.Host
{
    public static class HostCommands
    {
        public const string Help = "commands: list | show NAME | set NAME VALUE | run COMMAND [ARG] | call METHOD [ARGS] | back | tab N|NAME | stack | link URL | pause | resume | quit";

        // A command still running after this long is left to finish in the background.
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Runs one typed line; false when the line asks to quit. Problems are printed, not thrown.
        /// </summary>
        public static async Task<bool> Execute(string line)
        {
            var parts = (line ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return true;
            }
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var target = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var name = target.Length > 0 ? target[0] : null;
            var argument = target.Length > 1 ? target[1].Trim() : null;
            var presenter = HostSetup.Presenter;
            var viewModel = presenter.Current;
            try
            {
                switch (parts[0].ToLowerInvariant())
                {
                    case "quit":
                    case "exit":
                        return false;
                    case "list":
                        List(viewModel);
                        break;
                    case "stack":
                        Console.WriteLine("stack: " + string.Join(" > ", presenter.Stack.Select(x => x.GetType().Name)));
                        Console.WriteLine("tabs: " + string.Join(", ", presenter.Tabs.Select((x, i) => $"{i}{(i == presenter.SelectedTab ? "*" : "")} {x.GetType().Name}")));
                        break;
                    case "back":
                        if (presenter.Stack.Count < 2)
                        {
                            Console.WriteLine("nothing to go back to");
                        }
                        else
                        {
                            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(presenter.Stack.Last());
                        }
                        break;
                    case "tab":
                        var index = int.TryParse(name, out var number) ? number : presenter.Tabs.FindIndex(x => x.GetType().Name.StartsWith(name ?? "-", StringComparison.OrdinalIgnoreCase));
                        if (!presenter.SelectTab(index))
                        {
                            Console.WriteLine($"no tab {name}");
                        }
                        break;
                    case "show":
                        Console.WriteLine($"{name} = {Whole(Value(Owner(viewModel, name, out var last), last))}");
                        break;
                    case "set":
                        Set(viewModel, name, argument);
                        break;
                    // As the iOS AppDelegate: OpenUrl / ContinueUserActivity store the link, then
                    // OnActivated resumes the app, which handles the link (behind the PIN lock when it shows).
                    case "link":
                        Mvx.IoCProvider.Resolve<AppService>().DeepLinkUrl = name;
                        Mvx.IoCProvider.Resolve<AppService>().Resume();
                        break;
                    // As the iOS AppDelegate: OnResignActivation pauses the app, OnActivated resumes it.
                    case "pause":
                        Mvx.IoCProvider.Resolve<AppService>().Pause();
                        break;
                    case "resume":
                        Mvx.IoCProvider.Resolve<AppService>().Resume();
                        break;
                    case "run":
                        await Run(viewModel, name, argument);
                        break;
                    case "call":
                        await Call(viewModel, name, argument);
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }
            catch (NoPropertyException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"failed: {(ex is TargetInvocationException { InnerException: not null } tie ? tie.InnerException : ex)}");
            }
            return true;
        }

        private static void List(object viewModel)
        {
            if (viewModel == null)
            {
                Console.WriteLine("no screen");
                return;
            }
            var type = viewModel.GetType();
            Console.WriteLine($"{type.Name}:");
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly != typeof(MvxViewModel).Assembly)
                .Select(p => p.Name).Distinct().OrderBy(n => n).Select(n => FindProperty(viewModel, n)).ToList();
            foreach (var property in properties.Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType)))
            {
                string value;
                try
                {
                    value = Show(property.GetValue(viewModel));
                }
                catch (Exception ex)
                {
                    value = $"<{(ex.InnerException ?? ex).GetType().Name}>";
                }
                Console.WriteLine($"  {property.Name}{(property.CanWrite ? "" : " (read-only)")} = {value}");
            }
            var commands = properties.Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType)).Select(p => p.Name + ArgumentOf(p.GetValue(viewModel)));
            Console.WriteLine("  commands: " + string.Join(", ", commands));
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && m.GetBaseDefinition().DeclaringType.Assembly.GetName().Name.StartsWith("Ixvabex.Mobile"))
                .Select(m => $"{m.Name}({string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name))})").Distinct();
            Console.WriteLine("  methods: " + string.Join(", ", methods));
        }

        // The most derived public property of that name (view models re-declare some of their base's).
        private static PropertyInfo FindProperty(object target, string name)
        {
            return target?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => Depth(p.DeclaringType)).FirstOrDefault();
        }

        private static int Depth(Type type) => type == null ? 0 : 1 + Depth(type.BaseType);

        private static string Show(object value)
        {
            string text;
            if (value == null)
            {
                text = "null";
            }
            else if (value is string s)
            {
                text = "\"" + s + "\"";
            }
            else if (value is IEnumerable list)
            {
                text = $"[{list.Cast<object>().Count()} items]";
            }
            else
            {
                text = value.ToString();
            }
            text = text.Replace("\n", " ").Replace("\r", "");
            return text.Length > 160 ? text.Substring(0, 160) + "..." : text;
        }

        private static string ArgumentOf(object command)
        {
            var generic = command?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.Name.StartsWith("IMvxCommand`"));
            return generic == null ? "" : $"({generic.GetGenericArguments()[0].Name})";
        }

        private static void Set(object viewModel, string name, string value)
        {
            var owner = Owner(viewModel, name, out var last);
            var property = FindProperty(owner, last);
            // Bindings set private setters too, so any setter will do.
            if (property == null || !property.CanWrite)
            {
                Console.WriteLine($"no settable property {name}");
                return;
            }
            property.SetValue(owner, Convert(value, property.PropertyType));
            Console.WriteLine($"{name} = {Show(property.GetValue(owner))}");
        }

        // The object holding the last step of a path such as "Symptoms[2].Score" (a property, a
        // list item, a property of it...), as a list row's or a nested view's bindings reach it.
        private static object Owner(object viewModel, string path, out string last)
        {
            var steps = (path ?? "").Split('.');
            last = steps[^1];
            return steps.SkipLast(1).Aggregate(viewModel, Value);
        }

        // One step of a path: a property, with list indexes if any ("Symptoms[2]").
        private static object Value(object owner, string step)
        {
            var match = Regex.Match(step, @"^(\w+)((?:\[\d+\])*)$");
            var property = FindProperty(owner, match.Groups[1].Value) ?? throw new NoPropertyException($"no property {step}");
            var value = property.GetValue(owner);
            foreach (Match index in Regex.Matches(match.Groups[2].Value, @"\d+"))
            {
                var items = (value as IEnumerable)?.Cast<object>().ToList();
                var at = int.Parse(index.Value);
                value = at < items?.Count ? items[at] : throw new NoPropertyException($"no item {step}");
            }
            return value;
        }

        private class NoPropertyException : Exception
        {
            public NoPropertyException(string message) : base(message) { }
        }

        // A value whole: text as it is, plain values as text, anything else as indented JSON (enums by name).
        private static string Whole(object value)
        {
            if (value == null || value is string || value is IConvertible)
            {
                return value?.ToString() ?? "null";
            }
            return JsonConvert.SerializeObject(value, Formatting.Indented, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
            });
        }

        private static async Task Run(object viewModel, string name, string argument)
        {
            var property = FindProperty(viewModel, name);
            if (property == null || !(property.GetValue(viewModel) is ICommand command))
            {
                Console.WriteLine($"no command {name}");
                return;
            }
            // Typed commands get the argument converted to their type; async ones are awaited.
            var generic = command.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.Name.StartsWith("IMvxCommand`"));
            var parameter = generic == null ? argument : Convert(argument, generic.GetGenericArguments()[0]);
            if (!command.CanExecute(parameter))
            {
                Console.WriteLine($"{property.Name} cannot run now");
                return;
            }
            var executeAsync = command.GetType().GetMethod("ExecuteAsync", generic == null ? new[] { typeof(object) } : generic.GetGenericArguments());
            if (executeAsync != null)
            {
                await Await((Task)executeAsync.Invoke(command, new[] { parameter }));
            }
            else
            {
                command.Execute(parameter);
            }
        }

        private static async Task Call(object viewModel, string name, string argument)
        {
            var methods = viewModel?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)).ToList() ?? new List<MethodInfo>();
            foreach (var method in methods)
            {
                // A callback the view passes (a delegate parameter) is not typed: it prints what it is given.
                var parameters = method.GetParameters().Where(p => !IsCallback(p)).ToList();
                // One parameter takes the whole rest of the line (so JSON may hold spaces); more are split on spaces outside quotes.
                var values = parameters.Count == 1 && argument != null ? new List<string> { argument }
                    : Regex.Matches(argument ?? "", "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToList();
                if (values.Count > parameters.Count || values.Count < parameters.Count(p => !p.HasDefaultValue))
                {
                    continue;
                }
                var typed = parameters.Select((p, i) => i < values.Count ? Convert(values[i], p.ParameterType) : p.DefaultValue).ToList();
                var arguments = method.GetParameters().Select(p => IsCallback(p) ? Printer(p) : typed[parameters.IndexOf(p)]).ToArray();
                var result = method.Invoke(viewModel, arguments);
                if (result is Task task)
                {
                    await Await(task);
                    result = method.ReturnType.IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
                }
                if (result != null)
                {
                    Console.WriteLine($"= {Show(result)}");
                }
                return;
            }
            Console.WriteLine(methods.Count == 0 ? $"no method {name}" : $"{name} takes {string.Join(" or ", methods.Select(m => m.GetParameters().Count(p => !IsCallback(p))))} arguments");
        }

        private static bool IsCallback(ParameterInfo parameter) => typeof(Delegate).IsAssignableFrom(parameter.ParameterType);

        // A delegate of the parameter's type (an Action) that prints "name(arguments)" when called.
        private static Delegate Printer(ParameterInfo parameter)
        {
            var invoke = parameter.ParameterType.GetMethod("Invoke");
            var arguments = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToList();
            var body = Expression.Call(typeof(HostCommands).GetMethod(nameof(Print), BindingFlags.NonPublic | BindingFlags.Static), Expression.Constant(parameter.Name),
                Expression.NewArrayInit(typeof(object), arguments.Select(a => Expression.Convert(a, typeof(object)))));
            return Expression.Lambda(parameter.ParameterType, body, arguments).Compile();
        }

        private static void Print(string name, object[] arguments)
        {
            Console.WriteLine($"{name}({string.Join(", ", arguments.Select(Whole))})");
        }

        private static async Task Await(Task task)
        {
            if (await Task.WhenAny(task, Task.Delay(Wait)) != task)
            {
                Console.WriteLine("(still running)");
                return;
            }
            await task;
        }

        /// <summary>
        /// Text to the given type: "null", plain conversions (numbers, bools, enums, dates), else JSON.
        /// </summary>
        public static object Convert(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (text == null || text == "null")
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (underlying == typeof(string) || underlying == typeof(object))
            {
                return text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"") ? text[1..^1] : text;
            }
            if (underlying.IsEnum)
            {
                return int.TryParse(text, out var number) ? Enum.ToObject(underlying, number) : Enum.Parse(underlying, text, true);
            }
            var converter = TypeDescriptor.GetConverter(underlying);
            if (converter.CanConvertFrom(typeof(string)) && !text.StartsWith("{") && !text.StartsWith("["))
            {
                return converter.ConvertFromInvariantString(text);
            }
            return JsonConvert.DeserializeObject(text, type);
        }
    }
}
