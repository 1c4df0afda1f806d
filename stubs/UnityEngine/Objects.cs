// Stand-in for the Unity engine: objects, components, transforms and the messages sent to
// behaviours. It keeps the object tree and its geometry; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Unlike Unity, which destroys at the end of the current frame, this stub detaches and
        /// forgets the object at once. Only GameObjects and Texture2Ds are handled, so destroying
        /// another component leaves it attached, where Unity removes it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Texture2D texture = obj as Texture2D;
            if (texture != null) Texture2D.live.Remove(texture);
            GameObject gameObject = obj as GameObject;
            if (gameObject == null) return;
            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInTree<MonoBehaviour>(true)) behaviour.Send("OnDestroy");
            // The object leaves the tree at once, so a walk over its parent's children, which
            // runs over a copy, is not broken by it.
            gameObject.transform.SetParent(null);
            foreach (Transform descendant in gameObject.GetComponentsInTree<Transform>(true))
            {
                GameObject.all.Remove(descendant.gameObject);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject gameObject in GameObject.all.ToArray())
            {
                T found = gameObject.components.OfType<T>().FirstOrDefault();
                if (found != null && gameObject.activeInHierarchy) return found;
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public Transform transform { get; private set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            all.Add(this);
        }

        /// <summary>
        /// This stub only sets the flag and sends neither OnEnable nor OnDisable, both of which
        /// Unity sends.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>
        /// Only whole names match here; Unity also accepts a path such as Parent/Child.
        /// </summary>
        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        /// <summary>
        /// Awake is sent at once even when the object is inactive, while Unity waits for
        /// activation; OnEnable is never sent here.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(RectTransform).IsAssignableFrom(typeof(T)) || typeof(Canvas).IsAssignableFrom(typeof(T)) ||
                typeof(UI.Graphic).IsAssignableFrom(typeof(T)))
            {
                ReplaceTransform();
                if (typeof(T) == typeof(RectTransform)) return (T)(Component)transform;
            }
            T component = Attach((T)Activator.CreateInstance(typeof(T)));
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null) behaviour.Send("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponentsInTree<T>(false).FirstOrDefault();
        }

        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                received |= behaviour.Send(methodName);
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal IEnumerable<T> GetComponentsInTree<T>(bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (T component in components.OfType<T>()) yield return component;
            foreach (Transform child in transform)
            {
                foreach (T component in child.gameObject.GetComponentsInTree<T>(includeInactive)) yield return component;
            }
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // A RectTransform takes the place of the Transform, keeping its parent and children.
        private void ReplaceTransform()
        {
            if (transform is RectTransform) return;
            Transform old = transform;
            RectTransform rect = new RectTransform();
            components.Remove(old);
            transform = Attach(rect);
            rect.parentTransform = old.parentTransform;
            if (old.parentTransform != null)
            {
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            }
            rect.children.AddRange(old.children);
            foreach (Transform child in rect.children) child.parentTransform = rect;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // Messages are called by name, private ones too, as the engine does.
        internal bool Send(string methodName)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The engine's frame loop, driven by the host: Start before a behaviour's first Update, then
    /// Update of each active behaviour, then the frame's input ends.
    /// </summary>
    public static class Player
    {
        internal static bool quitRequested;

        /// <summary>Runs one frame; false once the application has quit.</summary>
        public static bool Frame()
        {
            MonoBehaviour[] behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.gameObject.activeInHierarchy))
            {
                behaviour.Send("Update");
            }
            Input.EndFrame();
            if (!quitRequested) return true;
            quitRequested = false;
            foreach (MonoBehaviour behaviour in Behaviours()) behaviour.Send("OnApplicationQuit");
            return false;
        }

        public static void MouseDown(Vector3 screenPoint)
        {
            Input.mouseDown = true;
            Input.mousePosition = screenPoint;
        }

        /// <summary>A click puts the left button down over the button, as a pointer does.</summary>
        public static void Click(UI.Button button)
        {
            Rect area = ((RectTransform)button.transform).screenRect;
            MouseDown(new Vector3(area.x + area.width / 2, area.y + area.height / 2, 0));
            button.onClick.Invoke();
        }

        public static void KeyDown(KeyCode key)
        {
            Input.keysDown.Add(key);
        }

        private static MonoBehaviour[] Behaviours()
        {
            return GameObject.all.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get { return parentTransform; } }

        public void SetParent(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Only an offset to the parent chain's screen origin is added; Unity applies the
        /// transform's own position, rotation and scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position)
        {
            Vector2 origin = Origin();
            return new Vector3(origin.x + position.x, origin.y + position.y, position.z);
        }

        // The screen point of this transform's local origin; a plain Transform takes its parent's.
        internal virtual Vector2 Origin()
        {
            return parentTransform != null ? parentTransform.Origin() : Vector2.zero;
        }
    }

    /// <summary>
    /// A rectangle placed in its parent's rectangle by anchors, pivot, anchoredPosition and
    /// sizeDelta. Screen coordinates have their origin at the bottom left; an overlay Canvas
    /// covers the screen.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;

        // The lower left corner's distance from the lower left anchor.
        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 move = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                sizeDelta = new Vector2(sizeDelta.x - move.x, sizeDelta.y - move.y);
                anchoredPosition = new Vector2(anchoredPosition.x + move.x * (1 - pivot.x), anchoredPosition.y + move.y * (1 - pivot.y));
            }
        }

        // The upper right corner's distance from the upper right anchor.
        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
            set
            {
                Vector2 move = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                sizeDelta = new Vector2(sizeDelta.x + move.x, sizeDelta.y + move.y);
                anchoredPosition = new Vector2(anchoredPosition.x + move.x * pivot.x, anchoredPosition.y + move.y * pivot.y);
            }
        }

        /// <summary>The rectangle on the screen, from the parent chain.</summary>
        public Rect screenRect
        {
            get
            {
                if (GetComponent<Canvas>() != null) return new Rect(0, 0, Screen.width, Screen.height);
                RectTransform parentRect = parentTransform as RectTransform;
                Rect area = parentRect != null ? parentRect.screenRect : new Rect(0, 0, Screen.width, Screen.height);
                float left = area.x + area.width * anchorMin.x, right = area.x + area.width * anchorMax.x;
                float bottom = area.y + area.height * anchorMin.y, top = area.y + area.height * anchorMax.y;
                float width = right - left + sizeDelta.x, height = top - bottom + sizeDelta.y;
                float pivotX = left + (right - left) * pivot.x + anchoredPosition.x;
                float pivotY = bottom + (top - bottom) * pivot.y + anchoredPosition.y;
                return new Rect(pivotX - width * pivot.x, pivotY - height * pivot.y, width, height);
            }
        }

        internal override Vector2 Origin()
        {
            Rect rect = screenRect;
            return new Vector2(rect.x + rect.width * pivot.x, rect.y + rect.height * pivot.y);
        }
    }

    public static class RectTransformUtility
    {
        // For an overlay canvas the camera is null and screen points are canvas points.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector2 origin = rect.Origin();
            localPoint = new Vector2(screenPoint.x - origin.x, screenPoint.y - origin.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Rect area = rect.screenRect;
            return screenPoint.x >= area.x && screenPoint.x < area.x + area.width &&
                screenPoint.y >= area.y && screenPoint.y < area.y + area.height;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Component
    {
        public RenderMode renderMode;
    }

    public class Camera : Component
    {
    }
}
