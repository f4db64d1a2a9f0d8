// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (UnityEngine): a part of a
// GameObject; messages (Awake, Update, ...) are found by name on every component by EngineHost.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each lookup forwards to the owning GameObject through gameObjectField; changing
    /// Behaviour.enabled calls EngineHost.Refresh on that object, and coroutines are started
    /// through EngineHost and halted by StopCoroutine marking them done rather than removing them.
    /// </summary>
    public class Component : Object
    {
        internal GameObject gameObjectField;
        // message state kept by EngineHost (not copied by Instantiate)
        internal bool awoken, started, enableSent;

        public GameObject gameObject { get { return gameObjectField; } internal set { gameObjectField = value; } }
        public Transform transform { get { return gameObjectField.transform; } }

        public string tag { get { return gameObjectField.tag; } set { gameObjectField.tag = value; } }

        public bool CompareTag(string tag) { return gameObjectField.CompareTag(tag); }

        public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectField.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectField.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return gameObjectField.GetComponents(type); }
        public T GetComponentInChildren<T>() { return gameObjectField.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { return gameObjectField.GetComponentInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectField.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObjectField.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectField.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (gameObjectField != null) EngineHost.Refresh(gameObjectField);
            }
        }

        public bool isActiveAndEnabled { get { return enabledField && gameObjectField != null && gameObjectField.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineHost.coroutines.Where(c => c.owner == this && c.routine == routine)) c.done = true;
        }

        public void StopAllCoroutines() { EngineHost.StopCoroutines(this); }
    }
}
