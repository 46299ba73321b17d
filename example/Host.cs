/*
 * Drives the TeleportEverything plugins from text commands. Start builds a world of manager
 * objects, creature and portal prefabs and a local player. Load adds the module plugins and then
 * the main plugin as components of one loader object. Execute parses one line, loads the plugins
 * on the first command that needs them, and then changes the world or reads it back. Objects the
 * host creates are kept in _world so Leave can destroy them, while the plugins live only on
 * _loader, which only Quit destroys. Screen numbers the shown controls into _controls, and click,
 * hover and set look their target up there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using SiblingModules;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TeleportEverything.Example
{
    /// <summary>
    /// Does the mod loader's and the game's part for TeleportEverything: makes a small world, loads
    /// the plugins as the loader does, runs frames and carries out one command a line. Everything it
    /// prints is read from the plugins and the stand-ins.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Default module list when Program gets no second argument; its order is the order Load
        /// adds the components in, and every name is a key of ModuleTypes.
        /// </summary>
        public static readonly string[] AllModules = { "Creatures", "Carts", "Boats", "QuickTeleport", "Items" };
        /// <summary>
        /// Case-insensitive, so "carts" on the command line still resolves; a name missing here is
        /// reported and skipped by Load rather than stopping it.
        /// </summary>
        private static readonly Dictionary<string, Type> ModuleTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            ["Creatures"] = typeof(TeleportCreaturesPlugin),
            ["Carts"] = typeof(TeleportCartsPlugin),
            ["Boats"] = typeof(TeleportBoatsPlugin),
            ["QuickTeleport"] = typeof(QuickTeleportPlugin),
            ["Items"] = typeof(TeleportItemsPlugin)
        };

        private readonly string _configFolder;
        private readonly string[] _modules;
        private readonly TextWriter _out;
        /// <summary>
        /// Every object the host makes for the world (managers, prefabs, placed portals and
        /// entrances, effects), so Leave and Join can tear it down; the plugin components sit on
        /// _loader and are never in this list.
        /// </summary>
        private readonly List<GameObject> _world = new List<GameObject>();
        /// <summary>
        /// Controls in the order the last Screen walk numbered them, so "#3" is the control printed
        /// as [#3]; rebuilt by every Screen call, including the silent one Find makes for names.
        /// </summary>
        private readonly List<Selectable> _controls = new List<Selectable>();
        /// <summary>
        /// One object carries every plugin component; null before Start and after Quit, and Load
        /// does nothing while it is null.
        /// </summary>
        private GameObject _loader;
        /// <summary>
        /// The control that last received pointer-enter, so the next Hover can send it pointer-exit
        /// first.
        /// </summary>
        private GameObject _hovered;
        private TMP_FontAsset _font;

        public Host(string configFolder, IEnumerable<string> modules, TextWriter output)
        {
            // Made absolute once, so Paths.ConfigPath and the cfg command name the same folder
            // however the path was typed.
            _configFolder = Path.GetFullPath(configFolder);
            // Copied at once because Program passes a lazy Where query; the list is then fixed for
            // the host's life.
            _modules = modules.ToArray();
            _out = output;
        }

        /// <summary>
        /// Null until Load runs; Execute uses that to decide whether the next command must load the
        /// plugins first.
        /// </summary>
        public TeleportEverythingPlugin Plugin { get; private set; }

        /// <summary>Makes the world, as it stands before the mod loader loads any plugin.</summary>
        public void Start()
        {
            // Runtime and plugin registry are cleared first, so a second Start begins with no
            // earlier plugins; Chainloader.PluginInfos is what the cm and config commands read
            // later.
            StubRuntime.Reset();
            Chainloader.PluginInfos.Clear();
            Localization.instance = new Localization("English");
            // Both start as true; the admin and server commands flip them one at a time.
            SiblingModule.HostIsAdmin = SiblingModule.ServerReachable = true;
            Directory.CreateDirectory(_configFolder);
            // Set before any plugin loads; the cfg command reads GUID.cfg from this same folder.
            Paths.ConfigPath = _configFolder;
            var atlas = new Texture2D(512, 512, TextureFormat.RGBA32, false) { name = "Font atlas" };
            _font = new TMP_FontAsset { name = "Game font", atlasTextures = new[] { atlas }, material = new Material((Shader)null) { mainTexture = atlas } };
            // Click, Hover and Set all go through EventSystem.current, so this object must exist
            // before any of them runs.
            Object.DontDestroyOnLoad(new GameObject("EventSystem", typeof(EventSystem)));
            // Kept out of _world, so leave and join never destroy the plugins; only Quit does.
            _loader = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(_loader);
            // Start ends in a joined, non-dedicated world with a local player.
            Join(false);
        }

        /// <summary>
        /// Loads the plugins as the mod loader does: modules first, as TeleportEverything
        /// soft-depends on them. Awake runs now; Start runs on the next frame.
        /// </summary>
        public void Load()
        {
            // Load runs at most once: after a successful load Plugin is set, and after Quit
            // _loader is null.
            if (Plugin != null || _loader == null) return;
            foreach (string module in _modules)
            {
                if (!ModuleTypes.TryGetValue(module, out Type type)) { _out.WriteLine("Unknown module " + module); continue; }
                // Modules are added in the order given, all before the main plugin.
                _loader.AddComponent(type);
            }

            Plugin = _loader.AddComponent<TeleportEverythingPlugin>();
        }

        /// <summary>Creates the game objects of a loaded world with its local player.</summary>
        private void Join(bool dedicated)
        {
            // Leave runs first, so joining twice never leaves two ZNet or two players behind.
            Leave();
            // Local helper: every object it makes is registered in _world so the next Leave
            // destroys it.
            GameObject Make<T>(string name) where T : Component
            {
                var go = new GameObject(name);
                go.AddComponent<T>();
                _world.Add(go);
                return go;
            }

            Make<ZNet>("ZNet").GetComponent<ZNet>().Dedicated = dedicated;
            var scene = Make<ZNetScene>("ZNetScene").GetComponent<ZNetScene>();
            // These five names are what ConfigurationPanel.PrefabsWith<Character> lists, sorted:
            // Boar, Deer, Greyling, Neck, Wolf; the two portals sort as portal_stone, portal_wood.
            foreach (string creature in new[] { "Boar", "Deer", "Greyling", "Neck", "Wolf" })
                scene.m_prefabs.Add(Prefab<Character>(creature));
            foreach (string portal in new[] { "portal_wood", "portal_stone" })
                scene.m_prefabs.Add(Prefab<TeleportWorld>(portal));
            Make<Game>("Game");
            Make<Hud>("Hud");
            Make<Menu>("Menu");
            Make<GameCamera>("GameCamera");
            Make<InventoryGui>("InventoryGui");
            Make<Chat>("Chat");
            // A dedicated world has no local player: m_localPlayer stays null from Leave, so the
            // player command fails and input prints "no player".
            if (dedicated) return;
            var player = Make<Player>("Player");
            player.AddComponent<PlayerController>();
            Player.m_localPlayer = player.GetComponent<Player>();
        }

        /// <summary>
        /// Deactivated before the component is added, so the component never wakes while it is a
        /// prefab; Portals skips these because it only counts active objects.
        /// </summary>
        private GameObject Prefab<T>(string name) where T : Component
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            prefab.AddComponent<T>();
            _world.Add(prefab);
            return prefab;
        }

        private void Leave()
        {
            // Entries already destroyed compare equal to null in Unity and are skipped.
            foreach (GameObject go in _world) if (go != null) Object.Destroy(go);
            _world.Clear();
            // Clearing the player and every window flag means a rejoined world starts with no
            // panel open and no stale player.
            Player.m_localPlayer = null;
            Menu.Visible = InventoryGui.Visible = Minimap.Open = global::Console.Visible = TextInput.Visible = StoreGui.Visible = false;
        }

        /// <summary>
        /// Unloads: the plugin objects are destroyed as when the game quits; then the world's portals
        /// and entrances are printed once, as they stand without the plugin.
        /// </summary>
        public void Quit()
        {
            // A second Quit returns here. DestroyImmediate makes the plugins' teardown happen now,
            // so Portals prints the world as it is once they are gone.
            if (_loader == null) return;
            Object.DestroyImmediate(_loader);
            _loader = null;
            Portals();
        }

        /// <summary>Runs one command; false after "quit".</summary>
        public bool Execute(string line)
        {
            // Empty words are dropped, so repeated spaces are harmless; a blank line or one
            // starting with "#" is skipped as a comment.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            // The text after the command word, with inner spaces kept, for commands whose names
            // hold spaces: "click Save all" gives "Save all".
            string rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                // What stands in the world before the loader runs may be typed first; any other
                // command loads the plugins.
                if (Plugin == null && !BeforeLoad.Contains(words[0].ToLowerInvariant())) Load();
                switch (words[0].ToLowerInvariant())
                {
                    // Returning false ends Program's loop; Program then exits without calling Quit
                    // a second time.
                    case "quit": Quit(); return false;
                    // "load" is not in BeforeLoad, so the line above has already loaded the
                    // plugins; nothing is left to do here.
                    case "load": break;
                    case "help": _out.WriteLine(Help); break;
                    // "frames" alone runs one frame; "frames 5" runs five.
                    case "frames": StubRuntime.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1); break;
                    case "wait":
                        // A wall-clock pause on this thread; only one frame runs after it, however
                        // long the pause.
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                        StubRuntime.RunFrame();
                        break;
                    case "keys":
                        // "keys LeftControl+F" parses each name without regard to case into
                        // KeyCode.LeftControl and KeyCode.F, pressed together before one frame; an
                        // unknown name throws and is reported as a failed command.
                        Input.Press(words[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
                        StubRuntime.RunFrame();
                        break;
                    case "screen": Screen(_out); if (words.Length > 1 && words[1] == "rows") Rows(); break;
                    case "click": Click(rest); break;
                    case "hover": Hover(rest); break;
                    case "set": Set(words); break;
                    // The optional number is applied while the new portal is still inactive; then
                    // every portal and entrance is printed.
                    case "portal": Place<TeleportWorld>(words, (p, v) => p.m_activationRange = v); Portals(); break;
                    case "entrance": Place<Teleport>(words, (t, v) => t.m_hoverOffset = v); Portals(); break;
                    case "portals": Portals(); break;
                    case "effect": Effect(words); break;
                    case "plugin": Register(words[1], words[2], words[3]); break;
                    case "leave": Leave(); StubRuntime.RunFrame(); break;
                    case "join": Join(words.Length > 1 && words[1] == "dedicated"); StubRuntime.RunFrame(); break;
                    case "open": Window(words[1], true); break;
                    case "close": Window(words[1], false); break;
                    case "player": PlayerState(words[1]); break;
                    // After leave, Game.instance is gone and this throws, which ends as "Command
                    // failed".
                    case "intro": Game.instance.Intro = words[1] == "on"; break;
                    // rest starts with the key itself, so cutting its length leaves the text:
                    // "word KEY Some text" gives "Some text".
                    case "word": Localization.instance.AddWord(words[1], rest.Substring(words[1].Length).Trim()); break;
                    // Five characters drop "click" from rest: "cm click Reset all" queues "Reset
                    // all". "cm click" with no label only draws.
                    case "cm": ConfigurationManager(words.Length > 2 && words[1] == "click" ? rest.Substring(5).Trim() : null); break;
                    case "config": SetConfig(words); break;
                    case "cfg": _out.Write(File.ReadAllText(Path.Combine(_configFolder, words[1] + ".cfg"))); break;
                    case "input": InputState(); break;
                    case "scroll": Input.SetScroll(float.Parse(words[1], CultureInfo.InvariantCulture)); StubRuntime.RunFrame(); break;
                    case "admin": SiblingModule.HostIsAdmin = words[1] == "on"; break;
                    case "server": SiblingModule.ServerReachable = words[1] == "up"; break;
                    default: _out.WriteLine("Unknown command: " + words[0] + " (try help)"); break;
                }
            }
            catch (Exception error) when (!(error is OutOfMemoryException))
            {
                _out.WriteLine("Command failed: " + error.Message);
            }

            return true;
        }

        /// <summary>
        /// Commands that do not load the plugins; an effect or foreign plugin typed here exists
        /// before TeleportEverything wakes.
        /// </summary>
        private static readonly string[] BeforeLoad = { "help", "plugin", "effect", "word", "quit" };

        private const string Help =
            "load | frames [N] | wait SECONDS | keys KEY[+KEY...] | scroll N | screen [rows] | click|hover NAME|LABEL|#N | set NAME|LABEL|#N VALUE\n" +
            "portal [RANGE] | entrance [OFFSET] | portals | effect [NAME] [BASE] [INTENSITY] | plugin GUID NAME VERSION\n" +
            "leave | join [dedicated] | open|close inventory|map|console|textinput|store|chat|menu | player dead|alive|teleporting|arrived\n" +
            "intro on|off | word KEY TEXT | cm | cm click LABEL | config GUID SECTION/KEY/VALUE | cfg GUID | input | admin on|off | server up|down | quit";

        /// <summary>
        /// Prints every visible canvas the plugins made, in hierarchy order: texts as they are, and
        /// each control numbered with its kind, label, value and whether it can be used.
        /// </summary>
        private void Screen(TextWriter writer)
        {
            // Numbering restarts at 1 on every screen.
            _controls.Clear();
            // FindObjectsOfTypeAll also returns inactive objects, so only active root canvases are
            // kept; nested canvases are reached through Walk.
            var roots = Resources.FindObjectsOfTypeAll<Canvas>().Where(c => c.gameObject.activeInHierarchy && c.transform.parent == null).ToList();
            if (roots.Count == 0) writer.WriteLine("(no panel is shown)");
            foreach (Canvas canvas in roots) Walk(writer, canvas.transform, 0);
        }

        private void Walk(TextWriter writer, Transform node, int depth)
        {
            // An inactive object hides its whole subtree.
            if (!node.gameObject.activeInHierarchy) return;
            Selectable control = node.GetComponent<Selectable>();
            if (control != null)
            {
                _controls.Add(control);
                writer.WriteLine($"{new string(' ', depth)}[#{_controls.Count}] {Describe(control)}");
                // A control is numbered and its children are not walked, so its label text is not
                // printed a second time and controls inside it get no number of their own.
                return;
            }

            TMP_Text text = node.GetComponent<TMP_Text>();
            // Indented one space per level; blank texts are skipped.
            if (text != null && !string.IsNullOrWhiteSpace(text.text)) writer.WriteLine(new string(' ', depth) + text.text);
            foreach (Transform child in node) Walk(writer, child, depth + 1);
        }

        private static string Describe(Selectable control)
        {
            string state = control.IsInteractable() ? "" : " (disabled)";
            string name = control.gameObject.name;
            switch (control)
            {
                case Toggle toggle: return $"toggle \"{Label(control)}\" {(toggle.isOn ? "on" : "off")}{state}";
                case Scrollbar _: return "scrollbar" + state;
                case Slider slider: return $"slider {name} = {slider.value.ToString("0.###", CultureInfo.InvariantCulture)} ({slider.minValue.ToString(CultureInfo.InvariantCulture)}..{slider.maxValue.ToString(CultureInfo.InvariantCulture)}){state}";
                case TMP_InputField input: return $"textbox {name} \"{input.text}\"{state}";
                case TMP_Dropdown dropdown:
                    // A value outside the option list, or an empty list, prints as "".
                    return $"choice {name} = \"{(dropdown.value >= 0 && dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "")}\" of [{string.Join(" | ", dropdown.options.Select(o => o.text))}]{state}";
                // Any Selectable not matched above is shown as a button; its name is added only
                // when it differs from its label.
                default: return $"button \"{Label(control)}\"{(Label(control) == name ? "" : " name=" + name)}{state}";
            }
        }

        private static string Label(Selectable control)
        {
            // GetComponentsInChildren includes the control itself; the first non-blank text is the
            // label, and the object name is the fallback.
            TMP_Text text = control.GetComponentsInChildren<TMP_Text>().FirstOrDefault(t => !string.IsNullOrWhiteSpace(t.text));
            return text == null ? control.gameObject.name : text.text;
        }

        private Selectable TryFind(string target)
        {
            // Only the "not found" error becomes null, which lets Set probe candidate names
            // without failing.
            try { return Find(target); }
            catch (ArgumentException) { return null; }
        }

        /// <summary>Finds a control of the last screen by number, or a shown one by name or label.</summary>
        private Selectable Find(string target)
        {
            // "#N" is 1-based and uses the list as it stands, without walking the screen again;
            // "#0" or a number past the count throws.
            if (target.StartsWith("#")) return _controls.ElementAtOrDefault(int.Parse(target.Substring(1)) - 1) ?? throw new ArgumentException("No control " + target + " on the last screen.");
            // A name walks the current screen silently, which renumbers _controls, so later "#N"
            // targets follow this walk rather than the last printed one.
            Screen(TextWriter.Null);
            // An exact name or label wins over a case-insensitive label prefix, and the first
            // match in walk order wins: "click sav" reaches a button labelled "Save".
            return _controls.FirstOrDefault(c => c.gameObject.name == target || Label(c) == target)
                ?? _controls.FirstOrDefault(c => Label(c).StartsWith(target, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No control named \"" + target + "\" is shown.");
        }

        /// <summary>A pointer click, as the event system sends it; then a frame runs.</summary>
        private void Click(string target)
        {
            Selectable control = Find(target);
            // A disabled control gets no event and no frame runs.
            if (!control.IsInteractable()) { _out.WriteLine("That control is disabled."); return; }
            // Selected first, as a pointer press would, then sent the click.
            EventSystem.current.SetSelectedGameObject(control.gameObject);
            ExecuteEvents.Execute<IPointerClickHandler>(control.gameObject, new PointerEventData(EventSystem.current), (handler, data) => handler.OnPointerClick((PointerEventData)data));
            StubRuntime.RunFrame();
        }

        /// <summary>The pointer leaves the control it was over and enters this one; then a frame runs.</summary>
        private void Hover(string target)
        {
            GameObject control = Find(target).gameObject;
            // The exit goes only to a previously hovered control that still exists.
            if (_hovered != null) ExecuteEvents.Execute<IPointerExitHandler>(_hovered, new PointerEventData(EventSystem.current), (handler, data) => handler.OnPointerExit((PointerEventData)data));
            _hovered = control;
            ExecuteEvents.Execute<IPointerEnterHandler>(control, new PointerEventData(EventSystem.current), (handler, data) => handler.OnPointerEnter((PointerEventData)data));
            StubRuntime.RunFrame();
        }

        private void Set(string[] words)
        {
            // A name may hold spaces: the longest leading words that name a shown control win.
            int split = Enumerable.Range(2, words.Length - 2).Reverse().FirstOrDefault(n => TryFind(string.Join(" ", words.Skip(1).Take(n - 1))) != null, 2);
            Selectable control = Find(string.Join(" ", words.Skip(1).Take(split - 1)));
            string value = string.Join(" ", words.Skip(split));
            if (!control.IsInteractable()) { _out.WriteLine("That control is disabled."); return; }
            switch (control)
            {
                case Slider slider:
                    // Dragging a slider selects it first, as a pointer press does.
                    EventSystem.current.SetSelectedGameObject(slider.gameObject);
                    // Unity's Slider clamps the assigned value to its minimum and maximum.
                    slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case TMP_InputField input:
                    // Typed while focused, then focus leaves the box, which ends the edit.
                    EventSystem.current.SetSelectedGameObject(input.gameObject);
                    input.text = value;
                    EventSystem.current.SetSelectedGameObject(null);
                    break;
                case TMP_Dropdown dropdown:
                    // An option's text is matched first and a number is taken as an index second:
                    // with options [Off, On], "On" gives 1 and "0" gives 0.
                    int index = dropdown.options.FindIndex(o => o.text == value);
                    dropdown.value = index >= 0 ? index : int.Parse(value);
                    break;
                default: throw new ArgumentException("Only sliders, text boxes and choice lists take a value.");
            }

            StubRuntime.RunFrame();
        }

        private void Place<T>(string[] words, Action<T, float> setup) where T : Component
        {
            // Named after the component type and kept inactive while setup runs, so the value is
            // in place before the component wakes on SetActive(true).
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T item = go.AddComponent<T>();
            if (words.Length > 1) setup(item, float.Parse(words[1], CultureInfo.InvariantCulture));
            go.SetActive(true);
            _world.Add(go);
            StubRuntime.RunFrame();
        }

        private void Portals()
        {
            // Counts from 1 in the order FindObjectsOfTypeAll returns; inactive portals, such as
            // the scene's prefabs, are skipped, while every entrance is printed.
            int n = 0;
            foreach (TeleportWorld portal in Resources.FindObjectsOfTypeAll<TeleportWorld>().Where(p => p.gameObject.activeInHierarchy))
                _out.WriteLine($"Portal {++n}: activation range {portal.m_activationRange.ToString("0.##", CultureInfo.InvariantCulture)} m, hover offset {portal.GetHoverOffset().ToString("0.##", CultureInfo.InvariantCulture)} m, target found {portal.TargetFound}");
            n = 0;
            foreach (Teleport entrance in Resources.FindObjectsOfTypeAll<Teleport>())
                _out.WriteLine($"Dungeon entrance {++n}: hover offset {entrance.GetHoverOffset().ToString("0.##", CultureInfo.InvariantCulture)} m");
        }

        /// <summary>
        /// Plays an effect: an object with an audio source at its base volume and a fade; after one
        /// frame the volumes are printed. Typed before the plugins load, it wakes before them.
        /// </summary>
        private void Effect(string[] words)
        {
            // Defaults: name "_target_found_red", base volume 0.8, intensity 1.
            string name = words.Length > 1 ? words[1] : "_target_found_red";
            float volume = words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 0.8f;
            float intensity = words.Length > 3 ? float.Parse(words[3], CultureInfo.InvariantCulture) : 1f;
            var go = new GameObject(name);
            // Inactive while the volume and intensity are set, so EffectFade sees both when it
            // wakes.
            go.SetActive(false);
            go.AddComponent<AudioSource>().volume = volume;
            go.AddComponent<EffectFade>().Intensity = intensity;
            go.SetActive(true);
            _world.Add(go);
            StubRuntime.RunFrame();
            // Every active effect is printed, including those from earlier effect commands.
            foreach (EffectFade fade in Resources.FindObjectsOfTypeAll<EffectFade>().Where(e => e.gameObject.activeInHierarchy))
                _out.WriteLine($"Effect {fade.name}: volume {fade.GetComponent<AudioSource>().volume.ToString("0.###", CultureInfo.InvariantCulture)}");
        }

        /// <summary>Another plugin the loader has loaded, with no settings of its own.</summary>
        private void Register(string guid, string name, string version)
        {
            var plugin = _loader.AddComponent<ForeignPlugin>();
            // Any entry under ForeignPlugin's own GUID is dropped, and the component is listed
            // under the typed GUID instead; typing the same GUID again replaces that entry.
            Chainloader.PluginInfos.Remove(ForeignPlugin.Guid);
            Chainloader.PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, name, version), Instance = plugin };
        }

        private void Window(string window, bool open)
        {
            switch (window)
            {
                case "inventory": InventoryGui.Visible = open; break;
                case "map": Minimap.Open = open; break;
                case "console": global::Console.Visible = open; break;
                case "textinput": TextInput.Visible = open; break;
                case "store": StoreGui.Visible = open; break;
                // Chat goes through its instance, which is gone after leave, so this window fails
                // then.
                case "chat": Chat.instance.DialogVisible = open; break;
                case "menu": Menu.Visible = open; break;
                default: throw new ArgumentException("Unknown window " + window);
            }

            StubRuntime.RunFrame();
        }

        private void PlayerState(string state)
        {
            Player player = Player.m_localPlayer;
            if (player == null) throw new InvalidOperationException("No local player.");
            // "dead" and "alive" set Dead. Any other word sets Teleporting, which is true only for
            // "teleporting", so "arrived" clears it.
            if (state == "dead" || state == "alive") player.Dead = state == "dead";
            else player.Teleporting = state == "teleporting";
            StubRuntime.RunFrame();
        }

        /// <summary>
        /// Draws every plugin's settings as the configuration manager does: an entry with a custom
        /// drawer draws itself, the others show their value. A queued click reaches the button with
        /// that text.
        /// </summary>
        private void ConfigurationManager(string click)
        {
            if (click != null) GUILayout.QueueClick(click);
            // Cleared before drawing, so the count taken before each drawer lets Skip read only
            // what that entry drew.
            GUILayout.Drawn.Clear();
            // Entries without an instance and foreign plugins are left out, since foreign plugins
            // bind no settings.
            foreach (PluginInfo info in Chainloader.PluginInfos.Values.Where(i => i.Instance != null && !(i.Instance is ForeignPlugin)))
            {
                _out.WriteLine($"{info.Metadata.Name} {info.Metadata.Version}");
                foreach (ConfigEntryBase entry in info.Instance.Config.Keys.Select(key => info.Instance.Config[key]))
                {
                    // Reads a field named CustomDrawer from any tag by reflection, and the first
                    // non-null value wins; null Tags leaves drawer null.
                    object drawer = entry.Description.Tags?.Select(t => t?.GetType().GetField("CustomDrawer")?.GetValue(t)).FirstOrDefault(d => d != null);
                    // A drawer of any other type is ignored and the serialized value is printed
                    // instead.
                    if (drawer is Action<ConfigEntryBase> draw)
                    {
                        int before = GUILayout.Drawn.Count;
                        draw(entry);
                        foreach (var (text, enabled) in GUILayout.Drawn.Skip(before))
                            _out.WriteLine($"  {entry.Definition.Section} / {entry.Definition.Key}: [{text}]{(enabled ? "" : " (greyed out)")}");
                    }
                    else _out.WriteLine($"  {entry.Definition.Section} / {entry.Definition.Key} = {entry.GetSerializedValue()}");
                }
            }

            StubRuntime.RunFrame();
        }

        /// <summary>Sets an entry's value as the configuration manager does when a setting is edited.</summary>
        private void SetConfig(string[] words)
        {
            // "config GUID General / Enabled / false" joins the words again and splits them at
            // "/", giving "General", "Enabled" and "false" once trimmed; a value holding "/" keeps
            // only its part before it, and an unknown GUID fails the command.
            PluginInfo info = Chainloader.PluginInfos[words[1]];
            string[] parts = string.Join(" ", words.Skip(2)).Split('/');
            ConfigEntryBase entry = info.Instance.Config[new ConfigDefinition(parts[0].Trim(), parts[1].Trim())];
            // The value goes through the same text conversion used when the .cfg file is read.
            entry.SetSerializedValue(parts[2].Trim());
            StubRuntime.RunFrame();
        }

        /// <summary>The height of every shown setting row, in order.</summary>
        private void Rows()
        {
            // Only active objects named "Setting row" count; their heights are printed as
            // sizeDelta.y.
            var rows = Resources.FindObjectsOfTypeAll<RectTransform>().Where(r => r.name == "Setting row" && r.gameObject.activeInHierarchy);
            _out.WriteLine("Row heights: " + string.Join(", ", rows.Select(r => r.sizeDelta.y.ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>What the game's own input code reads now; the scroll wheel as the camera read it in the last frame.</summary>
        private void InputState()
        {
            Player player = Player.m_localPlayer;
            _out.WriteLine($"Player takes input: {(player == null ? "no player" : player.TakeInput().ToString())}, controller takes input: {(player == null ? "no player" : player.GetComponent<PlayerController>().TakeInput(false).ToString())}");
            // Prints 0 when there is no camera, for example after leave.
            _out.WriteLine($"Scroll wheel: {(GameCamera.instance == null ? 0f : GameCamera.instance.LastScroll).ToString(CultureInfo.InvariantCulture)}, inventory shown: {InventoryGui.IsVisible()}");
            _out.WriteLine($"Cursor: {ZCursor.LockState}, visible {ZCursor.IsVisible}; pause menu shown: {Menu.IsVisible()}");
        }
    }

    /// <summary>Stands in for any other plugin that the host registers under its own GUID.</summary>
    [BepInPlugin(Guid, "Foreign plugin", "1.0.0")]
    internal sealed class ForeignPlugin : BaseUnityPlugin
    {
        internal const string Guid = "example.ForeignPlugin";
    }
}
