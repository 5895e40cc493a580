// Stand-in for Unity's Object: plain code so the game builds and runs without the engine.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        internal bool IsDestroyed;
        internal bool DestroyPending;

        // Releases what the object holds; runs once, when the engine destroys it.
        internal virtual void OnDestroyedByEngine() { }
        /// <summary>
        /// Types that do not override CloneObject throw NotSupportedException from Instantiate in
        /// this stub, unlike Unity, which can copy any Object.
        /// </summary>
        internal virtual Object CloneObject() => throw new NotSupportedException("Instantiate of " + GetType().Name);

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.IsDestroyed || obj.DestroyPending) return;
            obj.DestroyPending = true;
            Engine.PendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.IsDestroyed) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Transform) throw new InvalidOperationException("Destroying the transform component is not permitted.");
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else { obj.IsDestroyed = true; obj.OnDestroyedByEngine(); }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var copy = (T)original.CloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindFirstObjectByType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.IsDestroyed, yNull = y is null || y.IsDestroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !(exists is null) && !exists.IsDestroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsDestroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public class ScriptableObject : Object { }
}
