using System;
using System.Reflection;
using TeldeVik.MvcGui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Object = UnityEngine.Object;

namespace JalviZa.Start
{
    /// <summary>
    /// Builds a scene in code, in place of a Unity scene file. Each view controller gets a main panel
    /// on the canvas and, for every public field of a component type, a child named like the field
    /// that holds such a component. Missing art is a blank sprite. Nothing gets its Awake before
    /// Activate, as when Unity loads a scene.
    /// </summary>
    public class SceneBuilder
    {
        public readonly GameObject Root;
        public readonly Transform Canvas;
        public readonly FsUIViewManager ViewManager;

        public SceneBuilder(bool debugMode)
        {
            Root = new GameObject("Scene");
            Root.SetActive(false);
            GameObject canvas = Child("Canvas", Root.transform);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            Canvas = canvas.transform;
            EventSystem eventSystem = Add<EventSystem>("EventSystem");

            ViewManager = Add<FsUIViewManager>("FsUIViewManager");
            ViewManager.canvas = canvas.GetComponent<Canvas>();
            ViewManager.eventSystem = eventSystem;
            ViewManager.settings = new FsUISettings
            {
                debugMode = debugMode,
                defaultTransition = Prefab("DefaultTransition", go => go.AddComponent<FsUIFadeTransition>()),
            };

            Register(ViewManager.settings.popupViewController, Prefab("PopupViewController", go => go.AddComponent<FsUIPopupViewController>()));
            Register(ViewManager.settings.popup, PopupView("Popup"));
            Register(ViewManager.settings.fullscreenMask, Prefab("FullscreenMask", go => Stretch(go.AddComponent<FsUIView>().rectTransform)));
            Register(ViewManager.settings.tableViewSeparator, Prefab("TableViewSeparator", go => go.AddComponent<Image>()));
            Register(ViewManager.settings.autoSizeButton, Prefab("PopupButton", go =>
            {
                go.AddComponent<Button>().targetGraphic = go.AddComponent<Image>();
                Child("Label", go.transform).AddComponent<Text>();
            }));
        }

        /// <summary>Wakes the scene: Awake and OnEnable run in hierarchy order, Start on the first frame.</summary>
        public void Activate() => Root.SetActive(true);

        public static void Register(string name, Object asset) => Engine.RegisterResource(name, asset);

        public static GameObject Child(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        public static RectTransform Stretch(RectTransform rect)
        {
            rect.FillParent();
            return rect;
        }

        /// <summary>A scene object outside the canvas.</summary>
        public T Add<T>(string name) where T : Component => Child(name, Root.transform).AddComponent<T>();

        /// <summary>A prefab: kept out of the scene, only to be instantiated.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            GameObject prefab = Engine.CreatePrefab(name);
            build(prefab);
            return prefab;
        }

        /// <summary>A popup view prefab with the widgets FsUIPopupViewController finds by name.</summary>
        public static GameObject PopupView(string name)
        {
            return Prefab(name, go =>
            {
                Stretch(go.AddComponent<FsUIView>().rectTransform);
                Child("lblWindowTitle", go.transform).AddComponent<Text>();
                Child("lblMessage", go.transform).AddComponent<Text>();
                Child("ButtonPanel", go.transform).AddComponent<HorizontalLayoutGroup>();
                Child("btnOk", go.transform).AddComponent<Button>();
            });
        }

        /// <summary>A view controller on a game object named id, with its main panel on the canvas.</summary>
        /// <param name="preset">Sets, before the field-driven fill runs, the fields it should leave alone.</param>
        public T Controller<T>(string id, bool showAtStart = false, Action<T> preset = null) where T : FsUIViewController
        {
            T controller = Child(id, Root.transform).AddComponent<T>();
            controller.mainPanel = Child(id, Canvas).AddComponent<FsUIView>();
            Stretch(controller.mainPanel.rectTransform);
            controller.showAtStart = showAtStart;
            preset?.Invoke(controller);
            Fill(controller, controller.mainPanel.transform, 0);
            return controller;
        }

        /// <summary>
        /// Gives each unset public field of a component type a child named like the field holding that
        /// component; fields named "...Prefab", view controllers and base view controller fields are
        /// left to the caller. The project's own components are filled the same way.
        /// </summary>
        public static void Fill(Component owner, Transform parent, int depth, params string[] leave)
        {
            foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
                if (field.DeclaringType == typeof(FsUIViewController) || field.Name.EndsWith("Prefab") || IsSet(field.GetValue(owner))
                    || typeof(FsUIViewController).IsAssignableFrom(type) || type.IsAbstract || Array.IndexOf(leave, field.Name) >= 0)
                {
                    continue;
                }
                if (type == typeof(Sprite))
                {
                    field.SetValue(owner, BlankSprite(field.Name));
                }
                else if (type == typeof(GameObject))
                {
                    GameObject go = Child(field.Name, parent);
                    go.AddComponent<Image>();
                    field.SetValue(owner, go);
                }
                else if (type == typeof(Transform) || type == typeof(RectTransform))
                {
                    field.SetValue(owner, Child(field.Name, parent).transform);
                }
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    field.SetValue(owner, Widget(field.Name, type, parent, depth));
                }
            }
        }

        static bool IsSet(object value) => value is Object obj ? obj != null : value != null;

        /// <summary>A child holding a component of this type, with what the widget needs to work.</summary>
        public static Component Widget(string name, Type type, Transform parent, int depth)
        {
            GameObject go = Child(name, parent);
            Component component = go.AddComponent(type);
            if (component is Selectable selectable && !(component is Toggle) && go.GetComponent<Graphic>() == null)
            {
                selectable.targetGraphic = go.AddComponent<Image>();
            }
            if (go.GetComponent<ScrollRect>() is ScrollRect scrollRect)
            {
                scrollRect.viewport = Stretch((RectTransform)Child("viewport", go.transform).transform);
                scrollRect.content = Stretch((RectTransform)Child("content", scrollRect.viewport).transform);
            }
            if (component is FsUIView view && !(component is FsUIWindow))
            {
                Stretch(view.rectTransform);
            }
            if (depth < 3 && type.Assembly == typeof(SceneBuilder).Assembly)
            {
                Fill(component, go.transform, depth + 1);
            }
            return component;
        }

        public static Sprite BlankSprite(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
