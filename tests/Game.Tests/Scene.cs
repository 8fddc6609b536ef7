using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalleRo.Firebase;
using Firebase.Auth;
using Firebase.Firestore;
using Firebase.Storage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scene objects as a Unity scene would: objects are made under an inactive root, their
/// serialized fields are set by reflection, and the root is activated so that Awake, OnEnable and
/// Start run on objects whose fields are already set.
/// </summary>
public static class Scene
{
    private static readonly BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>The folder of Application.persistentDataPath for this test run.</summary>
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    static Scene()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
    }

    /// <summary>
    /// A fresh start of the game: no objects, no saved files, no signed-in user or data. booted: the
    /// Boot scene has run, so FirebaseSetup holds its handles as GameInitialization sets them.
    /// </summary>
    public static void Reset(bool booted = true)
    {
        EngineHost.Reset();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        Directory.CreateDirectory(DataPath);
        Session.auth = null;
        Session.parent = null;
        Session.player = null;
        FirebaseSetup.auth = booted ? FirebaseAuth.DefaultInstance : null;
        FirebaseSetup.db = booted ? FirebaseFirestore.DefaultInstance : null;
        FirebaseSetup.storage = booted ? FirebaseStorage.DefaultInstance : null;
        Set(typeof(Purchaser), "m_StoreController", null);
        Set(typeof(Purchaser), "m_StoreExtensionProvider", null);
    }

    /// <summary>An inactive root to build a scene under; activate it once its fields are set.</summary>
    public static GameObject Root(string name = "Scene")
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return root;
    }

    public static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>A child holding a component of type T.</summary>
    public static T Child<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

    /// <summary>Sets a field (private ones and those of base classes too) or a property.</summary>
    public static void Set(object target, string name, object value)
    {
        for (Type t = target as Type ?? target.GetType(); t != null; t = t.BaseType)
        {
            object instance = target is Type ? null : target;
            FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(instance, value); return; }
            PropertyInfo p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
            if (p != null) { p.SetValue(instance, value); return; }
        }
        throw new MissingMemberException((target as Type ?? target.GetType()).Name, name);
    }

    public static T Get<T>(object target, string name)
    {
        for (Type t = target as Type ?? target.GetType(); t != null; t = t.BaseType)
        {
            object instance = target is Type ? null : target;
            FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(instance);
            PropertyInfo p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
            if (p != null) return (T)p.GetValue(instance);
        }
        throw new MissingMemberException((target as Type ?? target.GetType()).Name, name);
    }

    /// <summary>Calls a method, private ones too (methods a scene wires to a button or an event).</summary>
    public static object Call(object target, string name, params object[] args)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethods(All | BindingFlags.DeclaredOnly)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m != null) return m.Invoke(target, args);
        }
        throw new MissingMethodException(target.GetType().Name, name);
    }

    /// <summary>
    /// Gives every empty serialized field of an engine type (GameObject, Transform, UI and text
    /// components) a child object holding it, named after the field; fields of the game's own types
    /// are left for the test to wire.
    /// </summary>
    public static T Fill<T>(T component) where T : Component
    {
        for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                if (f.GetValue(component) is UnityEngine.Object o && o) continue;
                object made = Make(component.gameObject, f.FieldType, f.Name);
                if (made != null) f.SetValue(component, made);
            }
        }
        return component;
    }

    private static object Make(GameObject parent, Type type, string name)
    {
        if (type == typeof(GameObject)) return Child(parent, name);
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(parent, name).transform;
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.Assembly != typeof(GameObject).Assembly) return null;
        Component c = Child(parent, name).AddComponent(type);
        if (c is Selectable s && !(c is TMP_InputField)) s.targetGraphic = c.gameObject.AddComponent<Image>();
        if (c is TMP_InputField field)
        {
            field.targetGraphic = c.gameObject.AddComponent<Image>();
            field.textComponent = Child<TextMeshProUGUI>(c.gameObject, "Text");
        }
        return c;
    }
}
