// Stand-in for the Unity player executable: loads scene 0 of a build file, runs frames at the build's rate
// while feeding its input script, until its time is up or the game quits, then prints the hierarchy of the
// loaded scenes and the member values the build asks for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;

namespace Player
{
    public class PlayerRun
    {
        public static readonly Dictionary<string, Action<JsonElement>> Devices = new Dictionary<string, Action<JsonElement>>();
        public readonly Build Build;
        readonly List<JsonElement> input;
        readonly float frameTime, seconds;

        static PlayerRun()
        {
            global::Player.Devices.Register();
        }

        public PlayerRun(Build build)
        {
            Build = build;
            frameTime = 1f / build.Number("frameRate", 30f);
            seconds = build.Number("seconds", 5f);
            input = build.Array("input").OrderBy(e => e.GetProperty("time").GetSingle()).ToList();
        }

        public void Start()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Runtime.Reset();
            global::Player.Devices.Reset();
            Build.Configure();
            SceneManager.Load(0, LoadSceneMode.Single);
        }

        public void Step(float duration)
        {
            float end = Time.time + duration - frameTime * 0.5f;
            while (Time.time < end && !Runtime.QuitRequested)
            {
                while (input.Count > 0 && input[0].GetProperty("time").GetSingle() < Time.time + frameTime)
                {
                    Apply(input[0]);
                    input.RemoveAt(0);
                }
                Runtime.Frame(frameTime);
            }
        }

        public void RunToEnd()
        {
            Step(seconds - Time.time);
            Runtime.Quit();
        }

        void Apply(JsonElement e)
        {
            if (e.TryGetProperty("mouse", out JsonElement mouse))
            {
                int touches = e.TryGetProperty("touches", out JsonElement t) ? t.GetInt32() : 1;
                var point = new Vector2(e.GetProperty("x").GetSingle(), e.GetProperty("y").GetSingle());
                HostInput.Pointer(mouse.GetString() != "up", point, touches);
            }
            else if (e.TryGetProperty("key", out JsonElement key))
                HostInput.Key(Enum.Parse<KeyCode>(key.GetString()), !e.TryGetProperty("down", out JsonElement down) || down.GetBoolean());
            else if (e.TryGetProperty("pause", out JsonElement pause))
                Runtime.SendToAll("OnApplicationPause", pause.GetBoolean());
            else if (e.TryGetProperty("click", out JsonElement click))
            {
                // A click calls the Button's onClick directly, but only when the button is active,
                // enabled and interactable. No pointer events or raycast are involved, so a UI
                // element drawn over the button does not block the click here as it would block a
                // tap in Unity.
                var button = Build.FindInScenes(click.GetString())?.GetComponent<UnityEngine.UI.Button>();
                if (button != null && button.isActiveAndEnabled && button.interactable)
                    button.onClick.Invoke();
            }
            else if (e.TryGetProperty("node", out JsonElement node))
                RunNode(node.GetString(), e);
            else
            {
                foreach (var device in Devices)
                    if (e.TryGetProperty(device.Key, out JsonElement _))
                    {
                        device.Value(e);
                        return;
                    }
                throw new InvalidDataException("Unknown input: " + e);
            }
        }

        // The CalmScript graph runtime's part: the node gets its inputs by port name, is executed, and its outputs are logged.
        void RunNode(string name, JsonElement e)
        {
            var node = (CalmScript.ScriptAction)Activator.CreateInstance(Build.FindStaticType(name) ?? throw new InvalidDataException("Unknown node: " + name));
            if (e.TryGetProperty("inputs", out JsonElement inputs))
                foreach (JsonProperty input in inputs.EnumerateObject())
                    node.SetInput(input.Name, Build.Convert(input.Value, node.InputType(input.Name), null));
            node.Execute();
            foreach (string output in node.OutputPorts())
                Debug.Log(node.Name.Substring(node.Name.LastIndexOf('/') + 1) + ": " + output + " = " + Show(node.GetOutput(output)));
        }

        public string Hierarchy()
        {
            var lines = new List<string>();
            foreach (GameObject go in Runtime.SceneObjects())
            {
                string path = go.name;
                for (Transform t = go.transform.parent; t != null; t = t.parent)
                    path = t.name + "/" + path;
                lines.Add(string.Format("{0} active={1} position={2} [{3}]", path, go.activeInHierarchy, go.transform.position,
                    string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name))));
            }
            return string.Join(Environment.NewLine, lines);
        }

        public static object Value(string query)
        {
            int slash = query.LastIndexOf('/');
            string[] member = query.Substring(slash + 1).Split('.');
            object target;
            if (slash < 0)
                target = null;
            else
            {
                GameObject go = Build.FindInScenes(query.Substring(0, slash));
                if (go == null)
                    return "(no object)";
                target = member[0] == "GameObject" ? go : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == member[0]);
                if (target == null)
                    return "(no component)";
            }
            Type type = target?.GetType() ?? Build.FindStaticType(member[0]);
            if (type == null)
                return "(no object)";
            for (int i = 1; i < member.Length; i++)
            {
                target = Read(target, type, member[i]);
                type = target?.GetType();
            }
            return target;
        }

        static object Read(object target, Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null)
                    return f.GetValue(target);
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null)
                    return p.GetValue(target);
            }
            return null;
        }

        public static string Show(object value)
        {
            if (value is string s)
                return s;
            if (value is IEnumerable list && !(value is Transform))
                return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            return value == null ? "null" : value.ToString();
        }

        public string Report()
        {
            var lines = new List<string> { "--- hierarchy ---", Hierarchy(), "--- values ---" };
            foreach (JsonElement q in Build.Array("print"))
                lines.Add(q.GetString() + " = " + Show(Value(q.GetString())));
            return string.Join(Environment.NewLine, lines);
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/Player -- <build file>");
                return 2;
            }
            var run = new PlayerRun(Build.FromFile(args[0]));
            run.Start();
            run.RunToEnd();
            Console.WriteLine(run.Report());
            return 0;
        }
    }
}
