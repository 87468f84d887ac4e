// Stand-in for the automation host: the task runner, which reads a task file and runs its steps
// through the plug-ins in its own folder, the way the host runs a task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AutoMate.Plugins.Activities;
using AutoMate.Plugins.AmlStatement;
using AutoMate.Plugins.Data;
using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.AmlStatement
{
    /// <summary>
    /// Reads a step element into the arguments of its runtime: each attribute sets the binder
    /// property of that name (ignoring case and a leading R or b before a capital) and goes into the
    /// parameters under its name in capitals; each child element becomes a plug-in object.
    /// </summary>
    public static class AmlStep
    {
        public static ExecuteArgs Read(XElement step, Func<string, Type> findType)
        {
            string activity = (string)step.Attribute("activity");
            Type binderType = findType(activity + "Binder");
            IDataBinder binder = binderType == null ? null : (IDataBinder)Activator.CreateInstance(binderType);
            var values = new Dictionary<string, string>();
            foreach (var attribute in step.Attributes().Where(a => a.Name.LocalName != "activity"))
            {
                values[attribute.Name.LocalName.ToUpperInvariant()] = attribute.Value;
                SetProperty(binder, attribute.Name.LocalName, attribute.Value);
            }

            var objects = new List<object>();
            foreach (var element in step.Elements())
            {
                Type type = findType(element.Name.LocalName);
                if (type == null)
                {
                    throw new AutoMateException("UNKNOWN_ELEMENT", "No plug-in class is named " + element.Name.LocalName + ".");
                }
                object item = Activator.CreateInstance(type);
                foreach (var attribute in element.Attributes())
                {
                    SetProperty(item, attribute.Name.LocalName, attribute.Value);
                }
                objects.Add(item);
                var list = binder == null ? null : binder.GetType().GetProperties()
                    .FirstOrDefault(p => p.PropertyType.IsGenericType && typeof(IList).IsAssignableFrom(p.PropertyType)
                        && p.PropertyType.GetGenericArguments()[0].IsInstanceOfType(item));
                if (list != null)
                {
                    ((IList)list.GetValue(binder)).Add(item);
                }
            }

            return new ExecuteArgs
            {
                Binder = binder,
                Parameters = new AmlParam(values, objects),
                SessionName = (string)step.Attribute("SessionName")
            };
        }

        private static void SetProperty(object target, string name, string text)
        {
            PropertyInfo property = target == null ? null : target.GetType().GetProperties().FirstOrDefault(p => p.CanWrite
                && (p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                    || (p.Name.Length > 1 && (p.Name[0] == 'R' || p.Name[0] == 'b') && char.IsUpper(p.Name[1])
                        && p.Name.Substring(1).Equals(name, StringComparison.OrdinalIgnoreCase))));
            if (property == null)
            {
                return;
            }
            Type type = property.PropertyType;
            object value = type == typeof(bool) ? AmlParam.ToBoolean(text)
                : type.IsEnum ? Enum.Parse(type, text, true)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            property.SetValue(target, value);
        }
    }
}

namespace AutoMate.Plugins.Activities
{
    /// <summary>
    /// Loads the plug-ins of a folder and runs task steps through their runtimes, one session
    /// store serving the whole task.
    /// </summary>
    public class TaskRunner
    {
        private readonly Dictionary<string, Type> runtimes = new Dictionary<string, Type>();
        private readonly List<Type> pluginTypes = new List<Type>();

        public TaskRunner(string folder, TextWriter output)
        {
            Action = new TaskAction(output);
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception e) when (e is ReflectionTypeLoadException || e is BadImageFormatException)
                {
                    continue;
                }
                Type plugin = types.FirstOrDefault(t => t.IsDefined(typeof(PluginAttribute), false));
                if (plugin == null)
                {
                    continue;
                }
                Activator.CreateInstance(plugin);
                pluginTypes.AddRange(types);
                foreach (Type type in types)
                {
                    var runtime = (ActivityRuntimeAttribute)Attribute.GetCustomAttribute(type, typeof(ActivityRuntimeAttribute));
                    if (runtime != null)
                    {
                        runtimes[runtime.Executes.Name] = type;
                    }
                }
            }
        }

        public TaskAction Action { get; private set; }

        public static int Main(string[] args)
        {
            var runner = new TaskRunner(AppDomain.CurrentDomain.BaseDirectory, Console.Out);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                runner.Action.IsAborting = true;
            };
            foreach (XElement step in XDocument.Load(args[0]).Root.Elements("step"))
            {
                Console.WriteLine("> " + (string)step.Attribute("activity"));
                try
                {
                    Print(runner.RunStep(step));
                }
                catch (Exception e)
                {
                    var error = e as AutoMateException;
                    Console.WriteLine("error {0}: {1}", error == null ? e.GetType().Name : error.Code, e.Message);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs one step element and returns its runtime, which holds the datasets and variables
        /// that the step set.
        /// </summary>
        public ActivityRuntime RunStep(XElement step)
        {
            string activity = (string)step.Attribute("activity");
            Type runtimeType;
            if (!runtimes.TryGetValue(activity + "Activity", out runtimeType))
            {
                throw new AutoMateException("UNKNOWN_ACTIVITY", "No plug-in runs the activity " + activity + ".");
            }
            ExecuteArgs args = AmlStep.Read(step, name => pluginTypes.FirstOrDefault(t => t.Name == name));
            var runtime = (ActivityRuntime)Activator.CreateInstance(runtimeType);
            runtime.Action = Action;
            runtime.Execute(args);
            return runtime;
        }

        private static void Print(ActivityRuntime runtime)
        {
            foreach (var dataset in runtime.Datasets)
            {
                Console.WriteLine("dataset " + dataset.Key);
                Console.WriteLine(string.Join("\t", dataset.Value.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName)));
                foreach (System.Data.DataRow row in dataset.Value.Rows)
                {
                    Console.WriteLine(string.Join("\t", row.ItemArray));
                }
            }
            foreach (var variable in runtime.Variables)
            {
                Console.WriteLine("{0} = {1}", variable.Key, variable.Value);
            }
        }
    }
}
