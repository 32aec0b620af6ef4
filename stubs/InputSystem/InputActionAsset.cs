// Stand-in for the Input System package's InputActionMap, InputActionAsset (with its JSON form), InputActionReference
// and the binding-override loading of InputActionRebindingExtensions (it cannot be had here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap
    {
        readonly string m_Name;
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;

        public InputActionMap(string name = null) { m_Name = name ?? ""; }

        public string name => m_Name;

        public void Enable() { foreach (InputAction action in m_Actions) action.Enable(); }
        public void Disable() { foreach (InputAction action in m_Actions) action.Disable(); }

        /// <summary>The action by name (case-insensitive); null, or an exception when asked, if there is none.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return found;
        }

        internal void AddAction(InputAction action)
        {
            action.m_Map = this;
            m_Actions.Add(action);
        }

        public override string ToString() => m_Asset != null ? $"{m_Asset.name}:{m_Name}" : m_Name;
    }

    public class InputActionAsset : ScriptableObject
    {
        [NonSerialized] internal readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        [NonSerialized] internal readonly List<(string name, string bindingGroup)> m_ControlSchemes = new List<(string, string)>();

        public void Enable() { foreach (InputActionMap map in m_Maps) map.Enable(); }

        /// <summary>The action by "Map/Action" or by name in any map (first map first).</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            if (actionNameOrId != null)
            {
                int slash = actionNameOrId.IndexOf('/');
                if (slash >= 0) found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
                else
                {
                    foreach (InputActionMap map in m_Maps)
                        if ((found = map.FindAction(actionNameOrId)) != null) break;
                }
            }
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return found;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return found;
        }

        internal IEnumerable<InputAction> AllActions => m_Maps.SelectMany(m => m.m_Actions);

        /// <summary>The control scheme names, in the asset's order.</summary>
        internal IEnumerable<string> ControlSchemeNames => m_ControlSchemes.Select(s => s.name);

        /// <summary>An asset from the package's JSON form: "name", "maps" (each with "name", "actions" with "name" and
        /// "type", and "bindings" with "name", "path", "groups", "action", "isComposite",
        /// "isPartOfComposite", "id"), "controlSchemes" (each with "name", "bindingGroup").</summary>
        public static InputActionAsset FromJson(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            JObject root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (JObject m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]) { m_Asset = asset };
                asset.m_Maps.Add(map);
                foreach (JObject a in m["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)a["type"] ?? "Value", true, out InputActionType type);
                    map.AddAction(new InputAction((string)a["name"], type));
                }
                int index = 0;
                foreach (JObject b in m["bindings"] ?? new JArray())
                {
                    string actionName = (string)b["action"] ?? "";
                    string path = (string)b["path"] ?? "";
                    string id = (string)b["id"];
                    var binding = new InputBinding
                    {
                        name = (string)b["name"] ?? "",
                        path = path,
                        groups = (string)b["groups"] ?? "",
                        action = actionName,
                        isComposite = (bool?)b["isComposite"] ?? false,
                        isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false,
                        id = !string.IsNullOrEmpty(id) && Guid.TryParse(id, out Guid g) ? g : StableId(asset.name + "/" + map.name + "/" + index + "/" + actionName + "/" + path)
                    };
                    index++;
                    InputAction action = map.FindAction(actionName);
                    if (action != null) action.m_Bindings.Add(binding);
                }
            }
            foreach (JObject s in root["controlSchemes"] ?? new JArray())
                asset.m_ControlSchemes.Add(((string)s["name"] ?? "", (string)s["bindingGroup"] ?? ""));
            return asset;
        }

        /// <summary>A binding without an id in the JSON gets one from its place in the asset, the same in every run, so
        /// that saved overrides find it again.</summary>
        static Guid StableId(string text)
        {
            using (MD5 md5 = MD5.Create()) return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }

    /// <summary>A reference to an action, as an asset.</summary>
    public class InputActionReference : ScriptableObject
    {
        [NonSerialized] InputAction m_Action;

        public InputAction action => m_Action;

        /// <summary>A reference to the action (null when the action is null).</summary>
        public static InputActionReference Create(InputAction action)
        {
            if (action == null) return null;
            var reference = CreateInstance<InputActionReference>();
            reference.m_Action = action;
            reference.name = action.ToString();
            return reference;
        }
    }

    public static class InputActionRebindingExtensions
    {
        /// <summary>Applies overrides saved as {"bindings":[{"action":"Map/Action","id":"…","path":"…"}]}: each goes to the
        /// binding of that action with that id. With removeExisting the other overrides are dropped first.</summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset actions, string json, bool removeExisting = true)
        {
            if (actions == null) throw new ArgumentNullException(nameof(actions));
            if (string.IsNullOrEmpty(json)) return;
            if (removeExisting)
                foreach (InputAction action in actions.AllActions)
                    for (int i = 0; i < action.m_Bindings.Count; i++)
                    {
                        InputBinding b = action.m_Bindings[i];
                        b.overridePath = null;
                        action.m_Bindings[i] = b;
                    }
            JObject root = JObject.Parse(json);
            foreach (JObject o in root["bindings"] ?? new JArray())
            {
                string actionName = (string)o["action"];
                string id = (string)o["id"];
                string path = (string)o["path"];
                if (!Guid.TryParse(id ?? "", out Guid guid)) continue;
                foreach (InputAction action in actions.AllActions)
                {
                    if (actionName != null && actionName != action.FullName && actionName != action.name) continue;
                    int i = action.m_Bindings.FindIndex(b => b.id == guid);
                    if (i < 0) continue;
                    InputBinding binding = action.m_Bindings[i];
                    binding.overridePath = path;
                    action.m_Bindings[i] = binding;
                }
            }
        }
    }
}
