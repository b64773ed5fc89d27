using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Garmerel.FSM
{
    /// <summary>
    /// State machine keyed by state name. The handlers of a state are the public parameterless
    /// methods &lt;State&gt;_OnEnter, &lt;State&gt;_OnUpdate and &lt;State&gt;_OnExit of the subclass;
    /// any of them may be absent. EnterState may be called from inside a handler.
    /// </summary>
    public class Fsm
    {
        private readonly Dictionary<string, Action[]> _states = new Dictionary<string, Action[]>();

        public string CurrentState { get; private set; }

        public string PrevState { get; private set; }

        public void AddState(string name)
        {
            _states[name] = new[] { Handler(name + "_OnEnter"), Handler(name + "_OnUpdate"), Handler(name + "_OnExit") };
        }

        public void EnterState(string name)
        {
            if (!_states.ContainsKey(name))
            {
                Debug.LogError("Fsm has no state " + name);
                return;
            }
            if (CurrentState != null)
            {
                _states[CurrentState][2]?.Invoke();
            }
            PrevState = CurrentState;
            CurrentState = name;
            _states[name][0]?.Invoke();
        }

        public void Update()
        {
            if (CurrentState != null)
            {
                _states[CurrentState][1]?.Invoke();
            }
        }

        private Action Handler(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null || method.ReturnType != typeof(void))
            {
                return null;
            }
            return (Action)Delegate.CreateDelegate(typeof(Action), this, method);
        }
    }
}
