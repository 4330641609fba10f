/*
 * Wraps an enumerator in a Task whose coroutine runs on a single TaskManager object, created on
 * first use and kept across scene loads. Run steps the wrapped enumerator itself, so Stop can end
 * it through a flag. Only a run that reaches the end marks the task Complete and calls back.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Runs coroutines as tasks on one lasting object, so they outlive the behaviour that started
    /// them; a task can be started with a completion callback, stopped, and asked if it is done.
    /// </summary>
    public class TaskManager : MonoBehaviour
    {
        public class Task
        {
            private readonly string m_Name;
            private readonly IEnumerator m_Routine;
            private Coroutine m_Coroutine;
            private bool m_Stopped;

            public Task(string name, IEnumerator routine)
            {
                m_Name = name;
                m_Routine = routine;
            }

            public string Name { get { return m_Name; } }
            public bool Running { get; private set; }
            public bool Complete { get; private set; }

            public void Start()
            {
                Start(null);
            }

            public void Start(Action onComplete)
            {
                // A task that is running or complete ignores Start, so its callback is never
                // registered twice.
                if (Running || Complete)
                {
                    return;
                }
                Running = true;
                m_Coroutine = Instance.StartCoroutine(Run(onComplete));
            }

            // A stopped task never completes and never calls back.
            public void Stop()
            {
                m_Stopped = true;
                Running = false;
                // s_Instance is read directly instead of through Instance, so stopping a task
                // never creates a manager object.
                if (m_Coroutine != null && s_Instance != null)
                {
                    s_Instance.StopCoroutine(m_Coroutine);
                }
                m_Coroutine = null;
            }

            private IEnumerator Run(Action onComplete)
            {
                // Yielding the wrapped routine's Current passes its yield instructions, such as
                // waits or nested coroutines, on to Unity.
                while (!m_Stopped && m_Routine.MoveNext())
                {
                    yield return m_Routine.Current;
                }
                if (m_Stopped)
                {
                    yield break;
                }
                Running = false;
                Complete = true;
                m_Coroutine = null;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        private static TaskManager s_Instance;

        public static TaskManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("TaskManager");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<TaskManager>();
                }
                return s_Instance;
            }
        }

        public Task CreateTask(IEnumerator routine)
        {
            // A created task does not run until Start is called.
            return new Task(null, routine);
        }

        public Task CreateTask(string name, IEnumerator routine)
        {
            return new Task(name, routine);
        }
    }
}
