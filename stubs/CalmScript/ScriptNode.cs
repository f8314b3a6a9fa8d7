// Stand-in for the CalmScript visual-scripting nodes: the node base class and the action node that the graph runtime executes.
using System;

namespace CalmScript
{
    public abstract class ScriptNode
    {
        public string Name
        {
            get
            {
                var node = (ScriptNodeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ScriptNodeAttribute));
                return node != null ? node.Path : GetType().Name;
            }
        }

        protected void LogError(string message)
        {
            UnityEngine.Debug.LogError(Name + ": " + message);
        }
    }

    public abstract class ScriptAction : ScriptNode
    {
        public bool IsDone { get; private set; }

        public void Execute()
        {
            IsDone = false;
            OnExecuted();
        }

        protected virtual void OnExecuted()
        {
            SetAsDone();
        }

        protected void SetAsDone()
        {
            IsDone = true;
        }
    }
}
