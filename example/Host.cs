/*
 * A command line goes from Run to Target, which finds an object by a slash path from the scene
 * roots, then to Call or a field or property write, with Arg turning each word into the
 * parameter's type. The project container is built once in the constructor. Each scene builder in
 * Scenes.cs replaces Scene and ends with InjectScene. Asset and InspectorFields fill an installer
 * from a JSON section, and Install binds that installer into a container.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Does Unity's part for the game: fills the installer assets from the settings file, runs the project
/// context, builds and loads the scenes (Scenes.cs), runs frames and carries out the player's commands.
/// </summary>
public partial class Host
{
    /// <summary>
    /// Built once and used as the parent of both scene containers, so its bindings can be resolved
    /// from either scene.
    /// </summary>
    public readonly DiContainer Project;
    public DiContainer Scene { get; private set; }
    /// <summary>
    /// Set by the quit command or by Application.quitting; Program's loop stops when it is true.
    /// </summary>
    public bool Quit { get; private set; }
    readonly JObject settings;

    public Host(string settingsFile = null, string saveDir = "save")
    {
        Engine.Reset();
        // Set before any container is built, so a service that reads persistentDataPath in its
        // constructor, as SQLExecuteHandler does, uses this directory; a relative saveDir is
        // resolved from the working directory.
        Application.persistentDataPath = Path.GetFullPath(saveDir);
        var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Only Chinese and Japanese are told apart: "fr" or "de" falls back to English, and any
        // "zh" region maps to Simplified Chinese.
        Application.systemLanguage = language == "zh" ? SystemLanguage.ChineseSimplified : language == "ja" ? SystemLanguage.Japanese : SystemLanguage.English;
        Application.quitting += () => Quit = true;
        settings = JObject.Parse(File.ReadAllText(settingsFile ?? Path.Combine(AppContext.BaseDirectory, "Resources", "settings.json")));

        Project = Install(new DiContainer(), Asset<GameSettingsInstaller>());
        Project.ResolveRoots();
        // Builders are registered by index before the first load, so LoadScene(0) runs
        // BuildStartScene.
        Engine.Scenes[0] = BuildStartScene;
        Engine.Scenes[1] = BuildGameScene;
        Engine.LoadScene(0);
    }

    public void Frame(float deltaTime = 1 / 30f) => Engine.Frame(deltaTime);

    /// <summary>Runs frames for the given game time, without waiting for it to pass.</summary>
    public void Wait(float seconds)
    {
        // Each step is a fixed 1/30 s frame, so Wait(2) runs about 60 frames, and zero or a
        // negative time runs none.
        for (float t = 0; t < seconds; t += 1 / 30f) Frame();
    }

    /// <summary>An object by its path from a root, inactive ones too.</summary>
    public GameObject Find(string path)
    {
        // The limit of 2 splits only at the first slash: "UICanvas/Panel/Setting" gives the root
        // "UICanvas" and the child path "Panel/Setting" for Transform.Find.
        var names = path.Split('/', 2);
        // When several roots share a name, the last one in Engine.Roots is used.
        var root = Engine.Roots.LastOrDefault(r => r.name == names[0]);
        return names.Length == 1 ? root?.gameObject : root?.Find(names[1])?.gameObject;
    }

    public T Get<T>(string path) => Find(path).GetComponent<T>();

    public void Run(string line)
    {
        // Empty entries are dropped, so extra spaces are harmless but no argument can contain a
        // space.
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        try
        {
            switch (w[0])
            {
                case "call":
                    Call(Target(w[1], w[2]), w[3], w.Skip(4).ToArray());
                    break;
                case "click":
                    var button = Find(w[1])?.GetComponent<Button>();
                    var image = button?.GetComponent<Image>();
                    // Mirrors what stops a real pointer click: an inactive object or parent, a
                    // disabled Button, or an Image that is not a raycast target; a Button without
                    // an Image passes that last check.
                    if (button == null || !button.gameObject.activeInHierarchy || !button.enabled || image != null && !image.raycastTarget)
                        Console.WriteLine(w[1] + " is not clickable");
                    else button.onClick.Invoke();
                    break;
                case "set":
                    var target = Target(w[1], w[2]);
                    var field = target.GetType().GetField(w[3]);
                    var property = target.GetType().GetProperty(w[3]);
                    if (field != null) field.SetValue(target, Arg(w[4], field.FieldType));
                    else property.SetValue(target, Arg(w[4], property.PropertyType));
                    break;
                case "mouse":
                    Engine.Mouse(w[1] == "down", new Vector3(Number(w[2]), Number(w[3])));
                    break;
                case "drag":
                    var dragged = Need(w[1]);
                    // Handlers are called directly in begin, drag, end order with only x set:
                    // begin at X0, drag and end at X1, and y is always 0.
                    foreach (var h in dragged.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(new PointerEventData { position = new Vector2(Number(w[2]), 0) });
                    foreach (var h in dragged.GetComponents<IDragHandler>()) h.OnDrag(new PointerEventData { position = new Vector2(Number(w[3]), 0) });
                    foreach (var h in dragged.GetComponents<IEndDragHandler>()) h.OnEndDrag(new PointerEventData { position = new Vector2(Number(w[3]), 0) });
                    break;
                case "show":
                    Show(Need(w[1]).transform, "");
                    break;
                case "quit":
                    Quit = true;
                    break;
                default:
                    Console.WriteLine("commands: call PATH COMPONENT METHOD [ARGS], click PATH, set PATH COMPONENT MEMBER VALUE, mouse down|up X Y, drag PATH X0 X1, wait SECONDS, show PATH, quit");
                    break;
            }
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Console.WriteLine("error: " + e.Message);
        }
    }

    /// <summary>A component at PATH by its type name, the GameObject itself, or a service of the containers where PATH is "-".</summary>
    object Target(string path, string component)
    {
        // The type is looked up by name in the assembly that holds ADManager, so it must be the
        // full type name there; resolving searches the current Scene container and, through it,
        // Project.
        if (path == "-") return Scene.Resolve(typeof(ADManager).Assembly.GetType(component));
        var go = Need(path);
        if (component == "GameObject") return go;
        // Named also checks base types, so "MonoBehaviour" matches the first game component; the
        // first match in component order wins.
        return go.GetComponents<Component>().FirstOrDefault(c => Named(c.GetType(), component)) ?? throw new ArgumentException("no " + component + " at " + path);
    }

    GameObject Need(string path) => Find(path) ?? throw new ArgumentException("no object at " + path);

    static bool Named(Type type, string name) => type != null && (type.Name == name || Named(type.BaseType, name));

    void Call(object target, string name, string[] args)
    {
        // Takes the first public method with that name whose parameters fit: at least as many
        // parameters as arguments, and no more required ones. For example, Foo(int a, int b = 2)
        // accepts one or two arguments; among overloads, GetMethods order decides.
        var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == name
            && m.GetParameters().Length >= args.Length && m.GetParameters().Count(p => !p.IsOptional) <= args.Length)
            ?? throw new ArgumentException("no method " + name + " taking " + args.Length + " arguments");
        method.Invoke(target, method.GetParameters().Select((p, i) => i < args.Length ? Arg(args[i], p.ParameterType) : p.DefaultValue).ToArray());
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    object Arg(string s, Type type)
    {
        if (type == typeof(Transform)) return Need(s).transform;
        if (type == typeof(GameObject)) return Need(s);
        if (type == typeof(Vector3))
        {
            var v = s.Split(',').Select(Number).ToArray();
            return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }
        // Other types go through Convert.ChangeType, so ints, floats, bools and strings work,
        // while types Convert cannot produce, such as enums, throw.
        return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    static void Show(Transform t, string indent)
    {
        var go = t.gameObject;
        var line = indent + t.name + (go.activeSelf ? "" : " (inactive)");
        if (go.GetComponent<Text>() is Text text) line += " text=\"" + text.text + "\"";
        if (go.GetComponent<Image>()?.sprite is Sprite sprite) line += " sprite=" + sprite.name;
        if (go.GetComponent<Slider>() is Slider slider) line += " value=" + slider.value.ToString(CultureInfo.InvariantCulture);
        Console.WriteLine(line + " pos=" + t.localPosition + " scale=" + t.localScale);
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), indent + "  ");
    }

    /// <summary>An installer asset filled from the settings file, as Unity loads it: public and [SerializeField] fields.</summary>
    T Asset<T>() => (T)(settings[typeof(T).Name] ?? new JObject()).ToObject(typeof(T), JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new InspectorFields() }));

    /// <summary>
    /// Chooses what Json.NET reads the way the inspector does: instance fields that are public or
    /// marked [SerializeField], so properties and other private fields keep their defaults.
    /// GetFields does not return private fields declared on base classes, so for a base class only
    /// its public fields are filled.
    /// </summary>
    class InspectorFields : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type type) =>
            type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))).Cast<MemberInfo>().ToList();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Without this, the default resolver leaves non-public fields unset, so private
            // [SerializeField] values would be skipped.
            property.Writable = true;
            return property;
        }
    }

    DiContainer Install(DiContainer container, ScriptableObjectInstaller installer)
    {
        container.Inject(installer);
        installer.InstallBindings();
        return container;
    }

    /// <summary>Injects the scene's components before their Awake, then makes the scene container's roots.</summary>
    void InjectScene()
    {
        // ToList copies the roots so the loop keeps working if injection changes the list; the
        // true argument includes inactive objects as well.
        foreach (var root in Engine.Roots.ToList())
            foreach (var mb in root.gameObject.GetComponentsInChildren<MonoBehaviour>(true)) Scene.Inject(mb);
        Scene.ResolveRoots();
    }
}
