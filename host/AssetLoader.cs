using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TerraScape.Configs;
using TerraScape.Gameplay;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Loads the configuration assets from the JSON files under Assets/Configs (beside the program, else under the
    /// current directory) into new ScriptableObjects, as the editor would hold them. JSON cannot hold object references,
    /// so each still-empty art reference (sprite, texture, material, mesh, audio clip, volume profile, art prefab) is
    /// then given a blank placeholder. Prefabs that need the game's own components are left empty for the scene
    /// builders: the building prefabs, the merged building prefabs, the extra card prefabs, the loading screen prefab and
    /// the objective prefabs.
    /// </summary>
    public static class AssetLoader
    {
        /// <summary>Fields left null: their prefabs carry game components and are made by the scene builders.</summary>
        static readonly HashSet<FieldInfo> leftForSceneBuilders = new HashSet<FieldInfo>
        {
            typeof(WeightedPrefab).GetField(nameof(WeightedPrefab.prefab)),
            typeof(MergedBuilding).GetField(nameof(MergedBuilding.prefab)),
            typeof(ExtraCard).GetField(nameof(ExtraCard.prefab)),
            typeof(ExtraCard).GetField(nameof(ExtraCard.previewPrefab)),
            typeof(LoadingScreens).GetField(nameof(LoadingScreens.loadingScreenPrefab)),
            typeof(GameEventSetting).GetField(nameof(GameEventSetting.prefab)),
        };

        const int MaxDepth = 12;

        /// <summary>The asset read from Assets/Configs/fileName, its empty art references filled with blanks.</summary>
        public static T Load<T>(string fileName) where T : ScriptableObject
        {
            T instance = ScriptableObject.CreateInstance<T>();
            instance.name = Path.GetFileNameWithoutExtension(fileName);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(FindFile(Path.Combine("Assets", "Configs", fileName))), instance);
            FillPlaceholders(instance, 0);
            return instance;
        }

        /// <summary>
        /// The challenges, with their challenge and map text assets read from Assets/Challenges: Challenges.json names
        /// them per entry in "challengeFileName" and "mapFileName" (keys that only this loader reads).
        /// </summary>
        public static Challenges LoadChallenges(string fileName = "Challenges.json")
        {
            Challenges challenges = Load<Challenges>(fileName);
            ChallengeFileNames names = JsonUtility.FromJson<ChallengeFileNames>(File.ReadAllText(FindFile(Path.Combine("Assets", "Configs", fileName))));
            List<Challenge> list = challenges.GetChallenges();
            for (int i = 0; i < list.Count && i < names.challenges.Count; i++)
            {
                list[i].challengeFile = LoadText(names.challenges[i].challengeFileName);
                list[i].mapFile = LoadText(names.challenges[i].mapFileName);
            }
            return challenges;
        }

        [Serializable]
        class ChallengeFileNames
        {
            public List<ChallengeFileName> challenges = new List<ChallengeFileName>();
        }

        [Serializable]
        class ChallengeFileName
        {
            public string challengeFileName;
            public string mapFileName;
        }

        static TextAsset LoadText(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            string path = FindFile(Path.Combine("Assets", "Challenges", fileName));
            return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(path) };
        }

        /// <summary>The file beside the program, else under the current directory.</summary>
        internal static string FindFile(string relativePath)
        {
            string besideProgram = Path.Combine(AppContext.BaseDirectory, relativePath);
            if (File.Exists(besideProgram)) return besideProgram;
            string inCurrentDirectory = Path.Combine(Directory.GetCurrentDirectory(), relativePath);
            if (File.Exists(inCurrentDirectory)) return inCurrentDirectory;
            throw new FileNotFoundException("Asset file not found beside the program or in the current directory", relativePath);
        }

        // ---------------------------------------------------------------- blank placeholders

        /// <summary>Walks the serialized fields of the object, its [Serializable] records, lists and arrays.</summary>
        static void FillPlaceholders(object target, int depth)
        {
            if (target == null || depth > MaxDepth) return;
            for (Type t = target.GetType(); t != null && t != typeof(object) && t != typeof(ScriptableObject) && t != typeof(UnityEngine.Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    if (leftForSceneBuilders.Contains(f)) continue;
                    object value = f.GetValue(target);
                    Type type = f.FieldType;
                    if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                    {
                        if (value is UnityEngine.Object o && o != null) continue;
                        UnityEngine.Object blank = Blank(type, f.Name);
                        if (blank != null) f.SetValue(target, blank);
                    }
                    else if (value is IList list && (type.IsArray || type.IsGenericType))
                    {
                        Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (typeof(UnityEngine.Object).IsAssignableFrom(element))
                            {
                                if (list[i] is UnityEngine.Object o && o != null) continue;
                                UnityEngine.Object blank = Blank(element, f.Name);
                                if (blank != null) list[i] = blank;
                            }
                            else if (IsRecord(element) && list[i] != null)
                            {
                                object item = list[i];
                                FillPlaceholders(item, depth + 1);
                                if (element.IsValueType) list[i] = item;
                            }
                        }
                    }
                    else if (IsRecord(type) && value != null)
                    {
                        FillPlaceholders(value, depth + 1);
                        if (type.IsValueType) f.SetValue(target, value);
                    }
                }
            }
        }

        static bool IsRecord(Type t) =>
            !t.IsPrimitive && !t.IsEnum && t != typeof(string) && t.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(t)
            && t.Assembly != typeof(UnityEngine.Object).Assembly && t.Assembly != typeof(object).Assembly;

        /// <summary>A blank object of the art type; null for a type that is not art (e.g. another config asset).</summary>
        static UnityEngine.Object Blank(Type type, string name)
        {
            if (type == typeof(Sprite))
            {
                Texture2D texture = BlankTexture(name);
                return Named(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)), name);
            }
            if (type == typeof(Texture2D) || type == typeof(Texture)) return BlankTexture(name);
            if (type == typeof(Material)) return new Material(new Shader("Blank")) { name = name };
            if (type == typeof(Mesh)) return new Mesh { name = name };
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 441, 1, 44100, false);
            if (type == typeof(GameObject)) return BlankPrefab(name);
            if (type == typeof(UnityEngine.Rendering.VolumeProfile)) return Named(ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>(), name);
            return null;
        }

        static Texture2D BlankTexture(string name) => new Texture2D(4, 4) { name = name };

        /// <summary>An art prefab: a root with one child, as the map's art is built (the map reads the first child's renderer).</summary>
        static GameObject BlankPrefab(string name)
        {
            GameObject prefab = StandIn.NewPrefab(name);
            var child = new GameObject("Mesh");
            child.transform.SetParent(prefab.transform, false);
            return prefab;
        }

        static T Named<T>(T obj, string name) where T : UnityEngine.Object
        {
            obj.name = name;
            return obj;
        }
    }
}
